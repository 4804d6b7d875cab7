// The key-ins of a station rail point (RP2): power-station equipment and ditches, section equipment and cables, tunnel equipment.
using System.Linq;
using Bentley.GeometryNET;
using Xunit;
using static milavan.BIMDesign.Electric.Tests.Host;

namespace milavan.BIMDesign.Electric.Tests
{
    public class RailPointTests
    {
        const string Lib = @"电力\设备.dgnlib\";

        /// <summary>Rail point RP2 on main lines R1 and R2 and side line R3, with its records.</summary>
        internal static Host Station()
        {
            // Host("RP2") registers design.dgn to RP2, so the key-ins accept it; rows added here
            // reach the add-in only when Start writes the project file.
            var host = new Host("RP2");
            // From the assertions, R1 runs along +X with elevation 10 plus a hundredth of the
            // station, e.g. 13 at K0+300, and positive offsets fall at negative Y.
            host.Add("route", new { route_code = "RC1", route_name = "R1", is_main = 1, project_code = "P1", rail_point_code = "RP2" });
            host.Add("route", new { route_code = "RC2", route_name = "R2", is_main = 1, project_code = "P1", rail_point_code = "RP2" });
            host.Add("route", new { route_code = "RC3", route_name = "R3", is_main = 0, project_code = "P1", rail_point_code = "RP2" });
            // P1 and P2 stand on R1, P2 with three bases over a width of 4; P3, on side line R3,
            // has no base model and gets no base.
            host.Add("power_station", new { equipment_code = "P1", route_name = "R1", equipment_station = "K0+100", equipment_offset = 5.0, equipment_width = 0.0, equipment_model = Lib + "变压器", base_model = Lib + "基础", base_num = 1, rail_point_code = "RP2" });
            host.Add("power_station", new { equipment_code = "P2", route_name = "R1", equipment_station = "K0+200", equipment_offset = -6.0, equipment_width = 4.0, equipment_model = Lib + "变压器", base_model = Lib + "基础", base_num = 3, rail_point_code = "RP2" });
            host.Add("power_station", new { equipment_code = "P3", route_name = "R3", equipment_station = "K0+100", equipment_offset = 2.0, equipment_width = 0.0, equipment_model = Lib + "变压器", base_model = "", base_num = 1, rail_point_code = "RP2" });
            // Type 1 is a ditch (inside width 0.8, baseboard 0.2, wall thickness given as text);
            // type 2 is a duct of outer diameter 0.1 and inner 0.08.
            host.Add("ditch_tube_type", new { ditch_type_no = 1, ditch_tube = 1, inside_width = 0.8, wall_thickness = "0.12", wall_height = 1.0, baseboard_thickness = 0.2, cover_base_height = 0.1, cover_thickness = 0.08, outer_diameter = 0.0, inner_diameter = 0.0 });
            host.Add("ditch_tube_type", new { ditch_type_no = 2, ditch_tube = 2, inside_width = 0.0, wall_thickness = "", outer_diameter = 0.1, inner_diameter = 0.08 });
            // PD1, type 1, runs from P1 to P2 with covers every 10 and left racks from 1 every 20
            // at height 0.5; PD2, type 2, runs from P1 to P3 as three ducts.
            host.Add("power_station_ditch", new { DitchNameNo = "PD1", DitchTypeNo = 1, EquipmentCodeStart = "P1", EquipmentCodeEnd = "P2", TopLevelStart = 0.0, TopLevelEnd = 0.0, CoverSectionDist = 10.0, DitchOffsetNum = 0, RackTypeLeft = Lib + "沟支架", RackStartLeft = 1.0, RackDistLeft = 20.0, InstallHeightLeft = 0.5, RackTypeRight = "", RackStartRight = 0.0, RackDistRight = 0.0, install_height_right = 0.0, rail_point_code = "RP2" });
            host.Add("power_station_ditch", new { DitchNameNo = "PD2", DitchTypeNo = 2, EquipmentCodeStart = "P1", EquipmentCodeEnd = "P3", TopLevelStart = 0.0, TopLevelEnd = 0.0, CoverSectionDist = 0.0, DitchOffsetNum = 3, RackTypeLeft = "", RackStartLeft = 0.0, RackDistLeft = 0.0, InstallHeightLeft = 0.0, RackTypeRight = "", RackStartRight = 0.0, RackDistRight = 0.0, install_height_right = 0.0, rail_point_code = "RP2" });
            // B1's altitude 9999 has its height taken from the route plus relative_altitude, and
            // it is turned 90 degrees; B2 uses altitude 50 as is.
            host.Add("power_section_equipment", new { equipment_code = "B1", equipment_no = "箱1", route_name = "R1", equipment_station = "K0+300", offset_distance = 3.0, altitude = 9999.0, relative_altitude = 0.5, angle_with_route = 90.0, base_model = Lib + "区间基础", equipment_model = Lib + "区间箱", rail_point_code = "RP2" });
            host.Add("power_section_equipment", new { equipment_code = "B2", equipment_no = "箱2", route_name = "R1", equipment_station = "K0+600", offset_distance = 3.0, altitude = 50.0, relative_altitude = 0.0, angle_with_route = 0.0, base_model = "", equipment_model = Lib + "区间箱", rail_point_code = "RP2" });
            // L1 has two rows, 箱1 at K0+300 and 箱2 at K0+600, both on side 0; only the first sets
            // the duct type.
            host.Add("power_section_cable", new { cable_no = "L1", route_name = "R1", equipment_no = "箱1", node_station = "K0+300", left_right = 0, ditch_type = 2, rail_point_code = "RP2" });
            host.Add("power_section_cable", new { cable_no = "L1", route_name = "R1", equipment_no = "箱2", node_station = "K0+600", left_right = 0, rail_point_code = "RP2" });
            // Each entry is node number, equipment code and ditch code: S1 starts at P1, and its
            // nodes name 箱1, 箱2 and 箱3.
            string[] nodes = { "1,P1,箱1", "2,,箱2", "3,,箱3" };
            foreach (var node in nodes.Select(n => n.Split(',')))
                host.Add("power_station_cable", new { cable_no = "S1", node_no = int.Parse(node[0]), cable_code = "YJV-S1", equipment_code = node[1], ditch_code = node[2], cable_side = 0, cable_order = 1, cable_layer = 1, node_type = 1, is_modified = 0, rail_point_code = "RP2" });
            host.Add("tunnel", new { tunnel_code = "TN1", tunnel_name = "一号隧道", route_code = "RC1", rail_point_code = "RP2" });
            // TN1's K0+400 row has a base and a box on side 2; the K0+450 row has a box only,
            // turned 90 degrees, on side 1.
            host.Add("tunnel_equipment", new { Station = "K0+400", LeftRight = 2, InsideDepth = 1.1, InstHeight = 500.0, EquipmentRotation = 0.0, BaseModelType = Lib + "区间基础", EQModelType = Lib + "区间箱", tunnel_code = "TN1" });
            host.Add("tunnel_equipment", new { Station = "K0+450", LeftRight = 1, InsideDepth = 1.1, InstHeight = 1000.0, EquipmentRotation = 90.0, BaseModelType = "", EQModelType = Lib + "区间箱", tunnel_code = "TN1" });
            return host;
        }

        [Fact]
        public void PlaceESPowerStationEMPlacesEquipmentAtStationAndOffset()
        {
            var host = Station().Start();
            host.Keyin("EBDElectricCmd PlaceESPowerStationEM");
            Assert.Empty(host.Messages);
            var equipment = host.Tagged("ElectricPrjItemType", "Classification", "设备");
            Assert.Equal(new[] { "P1", "P2", "P3" }, equipment.Select(e => Host.Prop(e, "Code")));
            // P1: K0+100 on R1 gives X 100 and Z 11, and offset 5 gives Y -5; P2: offset -6 gives
            // Y 6, and K0+200 gives Z 12.
            AssertPoint(100, -5, 11, equipment[0].Origin);
            AssertPoint(200, 6, 12, equipment[1].Origin);
            // P3 is 2 right of side line R3, measured from main line R2.
            AssertPoint(100, 8, 10, equipment[2].Origin);
            var bases = host.Tagged("ElectricPrjItemType", "Classification", "基础");
            // A single base keeps the equipment code, and several are numbered -1, -2, -3; P2's
            // three spread over its width 4 around its Y of 6: 8, 6, 4, two apart.
            Assert.Equal(new[] { "P1", "P2-1", "P2-2", "P2-3" }, bases.Select(e => Host.Prop(e, "Code")));
            Assert.Equal(new[] { 8.0, 6, 4 }, bases.Skip(1).Select(e => System.Math.Round(e.Origin.Y, 6)));
        }
    
        [Fact]
        public void PlaceESPStationDitchPlacesDitchesAndDuctsBetweenTheirEquipment()
        {
            var host = Station();
            // PD1's right racks have no spacing: only the first is placed.
            host.Db.Tables["power_station_ditch"].Rows[0]["RackTypeRight"] = Lib + "沟支架";
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESPStationDitch");
            Assert.Empty(host.Messages);

            // PD1 runs in plan from P1 (100, -5) to P2 (200, 6), about 100.6 long.
            double length = new DPoint3d(100, -5).DistanceXY(new DPoint3d(200, 6));
            var ditch = host.Elements.Where(e => e.Level == "变电所电缆沟").ToList();
            // The first ditch element's volume is 1.24 × 0.2 × that length, so it spans the whole
            // run.
            Assert.Equal(1.24 * length * 0.2, ditch[0].Volume, 6);
            Assert.Equal(1 + 2 * 2, ditch.Count);
            // Covers every 10 over about 100.6 make 10 whole pieces and one short one: 11.
            Assert.Equal(11, host.Elements.Count(e => e.Level == "变电所电缆沟盖板"));
            var racks = host.Tagged("ElectricPrjItemType", "Classification", "电缆");
            // Left racks start 1 in and repeat every 20: at 1, 21, 41, 61 and 81, five, as 101 is
            // past the end.
            Assert.Equal(new[] { "PD1-L-1", "PD1-L-2", "PD1-L-3", "PD1-L-4", "PD1-L-5", "PD1-R-1" }, racks.Select(e => Host.Prop(e, "Code")));
            // The height rises linearly from 11 at P1 to 12 at P2, giving 11 + 1/length at 1
            // along, less the install height 0.5.
            Assert.Equal(11 + 1 / length - 0.5, racks[0].Origin.Z, 3);

            var pipes = host.Elements.Where(e => e.Kind == "solid" && e.Level == "Default").ToList();
            Assert.Equal(3, pipes.Count);
            // Each duct is a ring of radii 0.05 and 0.04 (type 2's diameters halved) along the
            // straight 3D run from P1 (100, -5, 11) to P3 (100, 8, 10).
            double pipe = System.Math.PI * (0.05 * 0.05 - 0.04 * 0.04) * new DPoint3d(100, -5, 11).Distance(new DPoint3d(100, 8, 10));
            Assert.All(pipes, p => Assert.Equal(pipe, p.Volume, 9));
            // The origins of the three profiles lie 0.11 apart across the run, centred on X 100,
            // where P1 and P3 both lie.
            Assert.Equal(new[] { 100.11, 100.0, 99.89 }, pipes.Select(p => System.Math.Round(p.Children[0].Children[0].Origin.X, 6)));
        }
    
        [Fact]
        public void PlaceESQuJianShebeiPlacesSectionEquipmentOnItsBaseAtStationOffsetAndAltitude()
        {
            var host = Station().Start();
            host.Keyin("EBDElectricCmd PlaceESQuJianShebei");
            Assert.Empty(host.Messages);
            // B1 yields two elements tagged with its code: the base, then the box.
            var b1 = host.Tagged("ElectricPrjItemType", "Code", "B1");
            Assert.Equal(new[] { "区间基础", "区间箱" }, b1.Select(e => e.Name));
            // Altitude 9999: the route's elevation at K0+300 (13) plus 0.5; the box stands on the base's P0.
            AssertPoint(300, -3, 13.5, b1[0].Origin);
            AssertPoint(300, -3, 13.8, b1[1].Origin);
            Assert.Equal("箱1", Host.Prop(b1[1], "Name"));
            // angle_with_route 90 turns the base's X axis from the route's +X onto +Y.
            Assert.Equal(1, b1[0].Matrix.Column(0).Y, 9);
            // B2 has altitude 50 and relative altitude 0, so it stands at 50; with no base model
            // only the box is tagged.
            AssertPoint(600, -3, 50, host.Tagged("ElectricPrjItemType", "Code", "B2").Single().Origin);
        }

        [Fact]
        public void PlaceTXDianLanRunsTheSectionCableAlongTheFeatureLineWithItsDuct()
        {
            var host = Station();
            // L3 changes side in its only segment; L4 in two segments one after the other, the first with a duct.
            host.Add("power_section_cable", new { cable_no = "L3", route_name = "R1", equipment_no = "箱1", node_station = "K0+300", left_right = 0, rail_point_code = "RP2" });
            host.Add("power_section_cable", new { cable_no = "L3", route_name = "R1", equipment_no = "箱2", node_station = "K0+600", left_right = 1, rail_point_code = "RP2" });
            // Each entry is box, station and side: L4 is on side 0 at K0+300, side 1 at K0+400,
            // back to 0 at K0+500 and on to 箱2 at K0+600.
            string[] nodes = { "箱1,K0+300,0", ",K0+400,1", ",K0+500,0", "箱2,K0+600,0" };
            foreach (var row in nodes.Select(r => r.Split(',')))
                host.Add("power_section_cable", new { cable_no = "L4", route_name = "R1", equipment_no = row[0], node_station = row[1], left_right = int.Parse(row[2]), rail_point_code = "RP2" });
            host.Db.Tables["power_section_cable"].Select("cable_no = 'L4'")[0]["ditch_type"] = 2;
            host.Start();
            // The section boxes are placed first, as the cables start and end at them.
            host.Keyin("EBDElectricCmd PlaceESQuJianShebei");
            host.Keyin("EBDElectricCmd PlaceTXDianLan");
            Assert.Empty(host.Messages);
            var placed = host.Tagged("CommunicationPrjItemType", "Code", "L1");
            Assert.Equal(new[] { "linestring", "solid" }, placed.Select(e => e.Kind));
            var expected = new[] { new DPoint3d(300, -3, 13.8), new DPoint3d(300, -4, 13), new DPoint3d(500, -4, 15), new DPoint3d(600, -4, 16), new DPoint3d(600, -3, 50) };
            Assert.Equal(expected.Length, placed[0].Points.Count);
            for (int i = 0; i < expected.Length; i++)
                AssertPoint(expected[i].X, expected[i].Y, expected[i].Z, placed[0].Points[i]);
            Assert.Equal(new[] { 2, 3 }, new[] { placed[0].Weight, placed[0].Color });
            // The duct volume is the ring area of duct type 2 times the 3D length of all four
            // legs.
            double length = 0;
            for (int i = 1; i < expected.Length; i++)
                length += expected[i - 1].Distance(expected[i]);
            Assert.Equal(System.Math.PI * (0.05 * 0.05 - 0.04 * 0.04) * length, placed[1].Volume, 9);

            // A side change dips 1 under the track between its ends: here the boxes themselves.
            var l3 = host.Tagged("CommunicationPrjItemType", "Code", "L3").Single().Points;
            // Four points: each box, and between them one point 1 below each: 13.8 - 1 = 12.8 at
            // 箱1 and 50 - 1 = 49 at 箱2.
            Assert.Equal(4, l3.Count);
            AssertPoint(300, -3, 12.8, l3[1]);
            AssertPoint(600, -3, 49, l3[2]);
            // L4's first side change has no point at K0+400: it keeps box 1's point and no duct.
            var l4 = host.Tagged("CommunicationPrjItemType", "Code", "L4").Single().Points;
            // The second side change, from K0+500, dips 1 under the route's 15 there: 14.
            AssertPoint(500, -4, 14, l4[2]);
            AssertPoint(600, -3, 50, l4.Last());
        }

        [Fact]
        public void PlaceESTunnelEQPlacesEquipmentBesideTheTunnel()
        {
            var host = Station();
            // TN3's route has no record: only TN3 is skipped.
            host.Add("tunnel", new { tunnel_code = "TN3", tunnel_name = "三号隧道", route_code = "RC9", rail_point_code = "RP2" });
            // TN2 lies on R3 (RC3); its only row is a box at K0+750 on side 1.
            host.Add("tunnel", new { tunnel_code = "TN2", tunnel_name = "二号隧道", route_code = "RC3", rail_point_code = "RP2" });
            host.Add("tunnel_equipment", new { Station = "K0+750", LeftRight = 1, InsideDepth = 1.1, InstHeight = 0.0, EquipmentRotation = 0.0, BaseModelType = "", EQModelType = Lib + "区间箱", tunnel_code = "TN2" });
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESTunnelEQ");
            Assert.Empty(host.Messages);
            var cells = host.Elements.Where(e => e.Kind == "cell").ToList();
            // TN1 gives a base and a box at K0+400 and a box at K0+450, TN2 gives the fourth, and
            // TN3 gives none.
            Assert.Equal(new[] { "区间基础", "区间箱", "区间箱", "区间箱" }, cells.Select(e => e.Name));
            // Side 2 is 1.1 + 6.9 right of R1; InstHeight is in millimetres, the base and the box both stand at it.
            AssertPoint(400, -8, 14.5, cells[0].Origin);
            AssertPoint(400, -8, 14.5, cells[1].Origin);
            // K0+450, side 1, 1000 mm: Y +8 and Z 14.5 + 1 = 15.5; rotation 90 turns the box's X
            // axis onto +Y.
            AssertPoint(450, 8, 15.5, cells[2].Origin);
            Assert.Equal(1, cells[2].Matrix.Column(0).Y, 9);
            // On R3 past K0+500 the route heads atan(50 / 500) from X, and so does the box.
            Assert.Equal(System.Math.Atan2(50, 500), System.Math.Atan2(cells[3].Matrix.Column(0).Y, cells[3].Matrix.Column(0).X), 9);
        }
    
        [Fact]
        public void PlaceESPStationCableRunsFromTheEquipmentThroughItsNodesWithItsLength()
        {
            var host = Station();
            // B3 is a third box, 箱3, at K0+800, 3 right of R1 at altitude 50, for S1's last node.
            host.Add("power_section_equipment", new { equipment_code = "B3", equipment_no = "箱3", route_name = "R1", equipment_station = "K0+800", offset_distance = 3.0, altitude = 50.0, relative_altitude = 0.0, angle_with_route = 0.0, base_model = "", equipment_model = Lib + "区间箱", rail_point_code = "RP2" });
            // Cable S2's records match no element: no cable is made for it.
            for (int i = 1; i <= 3; i++)
                host.Add("power_station_cable", new { cable_no = "S2", node_no = i, cable_code = "YJV-S2", equipment_code = "X", ditch_code = "Y", cable_side = 0, cable_order = 1, cable_layer = 1, node_type = 1, is_modified = 0, rail_point_code = "RP2" });
            // Cable S3's first record reaches no ditch: it starts at its second record's equipment P2.
            foreach (var node in new[] { "1,P1,Y", "2,P2,箱1", "3,,箱2" }.Select(n => n.Split(',')))
                host.Add("power_station_cable", new { cable_no = "S3", node_no = int.Parse(node[0]), cable_code = "YJV-S3", equipment_code = node[1], ditch_code = node[2], cable_side = 0, cable_order = 1, cable_layer = 1, node_type = 1, is_modified = 0, rail_point_code = "RP2" });
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESPowerStationEM");
            host.Keyin("EBDElectricCmd PlaceESQuJianShebei");
            // The progress text goes to standard output, so it is captured here and the console
            // restored straight after.
            var status = new System.IO.StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(status);
            host.Keyin("EBDElectricCmd PlaceESPStationCable");
            System.Console.SetOut(console);
            Assert.Empty(host.Messages);
            // The progress bar closes once, after the last cable.
            Assert.EndsWith("正在放置车站电力电缆…… 完成", status.ToString().TrimEnd());
            Assert.Single(status.ToString().Split('\n'), l => l.Contains("完成"));
            // S3 starts at P2's port: P2's origin (200, 6, 12) moved -1, -0.2 in plan, the reverse
            // of P1's +1, +0.2, and 0.5 up, plus 0.006.
            AssertPoint(199, 5.8, 12.506, host.Tagged("SSSEquipmentItemType", "Name", "S3").Single().Children[1].CurvePoints()[0]);
            Assert.Empty(host.Tagged("SSSEquipmentItemType", "Name", "S2"));
            var cable = host.Tagged("SSSEquipmentItemType", "Name", "S1").Single();
            // Id joins cable_code and cable_no with a hyphen; Code is cable_code; the unit is 米.
            Assert.Equal(new[] { "YJV-S1-S1", "YJV-S1", "米" }, new[] { "Id", "Code", "SSSUnit" }.Select(p => Host.Prop(cable, p)));
            // From P1's port CP1 (on the equipment, not its base) to the CP1 ports of the boxes 箱1, 箱2 and 箱3.
            DPoint3d p1 = new DPoint3d(101, -4.8, 11.5), box1 = new DPoint3d(299.8, -3, 14), box2 = new DPoint3d(600, -2.8, 50.2);
            // SSSNum sums the straight distances between ports, the 200 being 箱2 to 箱3 at the same
            // offset and altitude, written with three decimals.
            Assert.Equal((p1.Distance(box1) + box1.Distance(box2) + 200).ToString("F3"), Host.Prop(cable, "SSSNum"));
            var path = cable.Children[1].CurvePoints();
            Assert.Equal(4, path.Count);
            // The path has one point per port, P1 and the three boxes, and both ends lie 0.006
            // above their ports (11.5 and 50.2).
            AssertPoint(101, -4.8, 11.506, path[0]);
            AssertPoint(800, -2.8, 50.206, path[3]);
        }
    }
}
