/*
 * Row types for the cross-section sizes of ditches and ducts; ditch_type_no, as the first field,
 * is the key for GetModel and Update.
 */
namespace milavan.BIMDesign.DB
{
    /// <summary>Cable ditch type of a substation.</summary>
    public class distribute_station_ditch_type : DbTable<distribute_station_ditch_type>
    {
        public int ditch_type_no;
        public double inside_width;
        /// <summary>
        /// These nullable sizes read as null when the cell is empty or blank text, where
        /// inside_width reads as zero.
        /// </summary>
        public double? wall_height;
        public double? baseboard_thickness;
        public double? cover_base_height;
        public double? cover_thickness;
    }

    /// <summary>Ditch (ditch_tube = 1) or duct type (otherwise) of stations and sections.</summary>
    public class ditch_tube_type : DbTable<ditch_tube_type>
    {
        public int ditch_type_no;
        public int? ditch_tube;
        public double inside_width;
        /// <summary>
        /// The wall thickness is stored as text, unlike the other sizes.
        /// </summary>
        public string wall_thickness;
        public double? wall_height;
        public double? baseboard_thickness;
        public double? cover_base_height;
        public double? cover_thickness;
        public double? outer_diameter;
        public double? inner_diameter;
    }
}
