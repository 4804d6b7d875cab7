using System.ComponentModel;

namespace milavan.BIMDesign.Core.EBDEnum
{
    /// <summary>
    /// Civil type of a registered design file (nav_file.civil_type holds the number). The power
    /// system is one value under several names.
    /// </summary>
    public enum CivilTypes
    {
        [Description("电力系统")]
        电力系统 = 1024,
        Electric = 1024,
        ElectricESIndoor = 1024,
        变电所 = 1024,
        Zdb = 1024,
        KJQJSB = 1024,
    }

    /// <summary>Type of a rail point (工点); stored by name or number in rail_point.rail_point_type.</summary>
    public enum RailPointTypes
    {
        车站,
        区间,
        路基,
        桥梁,
        隧道,
        站后,
    }
}
