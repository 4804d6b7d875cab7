namespace milavan.BIMDesign.DB
{
    /// <summary>Power equipment placed by station and offset along the route route_name.</summary>
    public class power_station : DbTable<power_station>
    {
        public string equipment_code;
        public string route_name;
        public string equipment_station;
        public double equipment_offset;
        public double equipment_width;
        public string equipment_model;
        public string base_model;
        public int base_num;
        public string rail_point_code;
    }

    /// <summary>A ditch or duct run between two power_station equipments; DitchTypeNo refers to ditch_tube_type.</summary>
    public class power_station_ditch : DbTable<power_station_ditch>
    {
        public string DitchNameNo;
        public int DitchTypeNo;
        public string EquipmentCodeStart;
        public string EquipmentCodeEnd;
        public double TopLevelStart;
        public double TopLevelEnd;
        public double CoverSectionDist;
        public int DitchOffsetNum;
        public string RackTypeLeft;
        public double RackStartLeft;
        public double RackDistLeft;
        public double InstallHeightLeft;
        public string RackTypeRight;
        public double RackStartRight;
        public double RackDistRight;
        public double install_height_right;
        public string rail_point_code;
    }

    /// <summary>A node of a station cable; a cable is its rows with the same cable_no, by node_no.</summary>
    public class power_station_cable : DbTable<power_station_cable>
    {
        public string cable_no;
        public int node_no;
        public string cable_code;
        public string equipment_code;
        public string ditch_code;
        public int cable_side;
        public int cable_order;
        public int cable_layer;
        public int node_type;
        public int is_modified;
        public string rail_point_code;

        protected override string[] KeyColumns
        {
            get { return new[] { "cable_no", "node_no" }; }
        }
    }
}
