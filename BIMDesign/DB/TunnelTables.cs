/*
 * Row types for tunnels and their equipment; an equipment row is tied to its tunnel only through
 * tunnel_code.
 */
namespace milavan.BIMDesign.DB
{
    public class tunnel : DbTable<tunnel>
    {
        public string tunnel_code;
        public string tunnel_name;
        public string route_code;
        public string rail_point_code;
    }

    /// <summary>Equipment in the tunnel tunnel_code; LeftRight 2 = right side; InstHeight in millimetres.</summary>
    public class tunnel_equipment : DbTable<tunnel_equipment>
    {
        /// <summary>
        /// With no KeyColumns override, Station is the key, so Update matches equipment rows by
        /// Station alone across all tunnels.
        /// </summary>
        public string Station;
        public int LeftRight;
        public double InsideDepth;
        public double InstHeight;
        public double EquipmentRotation;
        public string BaseModelType;
        public string EQModelType;
        public string tunnel_code;
    }
}
