using System.Collections.Generic;

namespace milavan.BIMDesign.DB
{
    /// <summary>Power equipment along a route; altitude 9999 means "relative_altitude above the route".</summary>
    public class power_section_equipment : DbTable<power_section_equipment>
    {
        public string equipment_code;
        public string equipment_no;
        public string route_name;
        public string equipment_station;
        public double? offset_distance;
        public double? altitude;
        public double? relative_altitude;
        public double? angle_with_route;
        public string base_model;
        public string equipment_model;
        public string rail_point_code;

        /// <summary>The rows that match strWhere ("" = all rows), as objects.</summary>
        public new List<power_section_equipment> GetList(string strWhere)
        {
            return GetList(base.GetList(strWhere));
        }

        public static List<power_section_equipment> GetList(List<power_section_equipment> list)
        {
            return list;
        }
    }

    /// <summary>One node of a section cable; a cable is its rows with the same cable_no, in table order.</summary>
    public class power_section_cable : DbTable<power_section_cable>
    {
        public string cable_no;
        public string route_name;
        public string equipment_no;
        public string node_station;
        public int? left_right;
        public int? ditch_type;
        public string rail_point_code;
    }
}
