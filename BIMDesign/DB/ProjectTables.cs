namespace milavan.BIMDesign.DB
{
    /// <summary>A rail point (工点); rail_point_type is a RailPointTypes name or number.</summary>
    public class rail_point : DbTable<rail_point>
    {
        public string rail_point_code;
        public string rail_point_name;
        public string rail_point_type;
        public string project_code;
    }

    /// <summary>A design file registered to a rail point; file_path may be relative to the project folder.</summary>
    public class nav_file : DbTable<nav_file>
    {
        public string rail_point_code;
        public int civil_type;
        public string milavan_code;
        public string file_path;

        protected override string[] KeyColumns
        {
            get { return new[] { "rail_point_code", "civil_type", "milavan_code" }; }
        }
    }

    /// <summary>A route (alignment) of the project; route_name is the alignment's name in the design file.</summary>
    public class route : DbTable<route>
    {
        public string route_code;
        public string route_name;
        public int? is_main;
        public string project_code;
        public string rail_point_code;
    }
}
