// The substation key-ins of a 站后 rail point: outdoor equipment and site, indoor cabinets, ditches and cables.
using System.Linq;
using Bentley.GeometryNET;
using KSJ.SDK.MstnNet;
using Xunit;
using static milavan.BIMDesign.Electric.Tests.Host;

namespace milavan.BIMDesign.Electric.Tests
{
    /// <summary>
    /// Each test builds the substation ES1 records, starts the host, runs one or more
    /// EBDElectricCmd key-ins in the order their outputs depend on, and checks the tagged elements
    /// they leave. A test that needs extra records adds them before Start.
    /// </summary>
    public class SubstationTests
    {
        /// <summary>
        /// Prefix joined to each cell name in the records, so every type field below reads as a
        /// library path plus a cell name.
        /// </summary>
        const string Lib = @"电力\设备.dgnlib\";

        /// <summary>Substation ES1: transformer T1 on one base with support and clamps, T2 on three bases, building C1, a 40 x 30 fence with a gate in its east wall.</summary>
        static Host Substation()
        {
            var host = new Host();
            // T1 has OffsetX 1, so the test expects its equipment at x 11, which is its coordinate
            // 10 plus the offset. Its rotation of 90 carries through to the clamp and port points
            // checked later.
            host.Add("es_equipment", new { EquipmentId = "ID-T1", EquipmentCode = "T1", BaseType = Lib + "基础", BaseNum = 1, SupportFrameType = Lib + "支架", EquipmentType = Lib + "变压器", ClampType1 = Lib + "金具", ClampType2 = Lib + "金具", EquipmentCoordinateX = 10.0, EquipmentCoordinateY = 20.0, OffsetX = 1.0, OffsetY = 0.0, Width = 0.0, Rotation = 90.0, ESstationCode = "ES1" });
            // T2 has three bases across Width 3, and the test expects them at x 18.5, 20 and 21.5:
            // 1.5 apart and centred on its coordinate 20.
            host.Add("es_equipment", new { EquipmentId = "ID-T2", EquipmentCode = "T2", BaseType = Lib + "基础", BaseNum = 3, SupportFrameType = "", EquipmentType = Lib + "变压器", ClampType1 = "", ClampType2 = "", EquipmentCoordinateX = 20.0, EquipmentCoordinateY = 20.0, OffsetX = 0.0, OffsetY = 0.0, Width = 3.0, Rotation = 0.0, ESstationCode = "ES1" });
            host.Add("es_equipment", new { EquipmentId = "ID-C1", EquipmentCode = "C1", BaseType = "", BaseNum = 1, SupportFrameType = "", EquipmentType = Lib + "集装箱", ClampType1 = "", ClampType2 = "", EquipmentCoordinateX = 30.0, EquipmentCoordinateY = 5.0, OffsetX = 0.0, OffsetY = 0.0, Width = 0.0, Rotation = 0.0, ESstationCode = "ES1" });
            // Fence corners in counter-clockwise order, each as "x,y". FenceCode follows this
            // order, so wall 1 runs along y 0 and wall 2 along x 40.
            string[] corners = { "0,0", "40,0", "40,30", "0,30" };
            for (int i = 0; i < corners.Length; i++)
            {
                // Splits "x,y" and parses both parts, giving xy[0] as X and xy[1] as Y.
                var xy = corners[i].Split(',').Select(double.Parse).ToArray();
                host.Add("es_site", new { FenceId = "F" + (i + 1), FenceCode = (i + 1).ToString(), Name = "围墙", FenceCoordinateX = xy[0], FenceCoordinateY = xy[1], Hight = 2.5, Width = 0.0, DoorType = "", ESstationCode = "ES1" });
            }
            // G1's name holds two names split by "/", and CabinetCopyNum is 2, so two cabinets
            // come out 0.8 apart in direction 90: y 9 and y 9.8 in the indoor test.
            host.Add("es_indoor", new { CabinetNo = "G1", CabinetName = "1AH-进线/2AH-出线", CabinetType = Lib + "机柜", EquipmentCode = "C1", RoomName = "配电室", CabinetX = 2.0, CabinetY = 3.0, InstallH = 0.3, InstallAngle = 90.0, CabinetCopyNum = 2, CabinetCopyDirection = 90.0, CabinetCopyDistance = 0.8, ESstationCode = "ES1" });
            // G2 has a single copy and a name without "/". The indoor test expects its code to
            // fall back to the CabinetNo "G2".
            host.Add("es_indoor", new { CabinetNo = "G2", CabinetName = "备用", CabinetType = Lib + "机柜", EquipmentCode = "C1", RoomName = "配电室", CabinetX = 5.0, CabinetY = 0.0, InstallH = 0.0, InstallAngle = 0.0, CabinetCopyNum = 1, CabinetCopyDirection = 0.0, CabinetCopyDistance = 0.0, ESstationCode = "ES1" });
            // Ditch type 1, referred to by D1's DitchTypeNo. The ditch test works out volumes from
            // these sizes.
            host.Add("distribute_station_ditch_type", new { ditch_type_no = 1, inside_width = 0.6, wall_height = 0.8, baseboard_thickness = 0.1, cover_base_height = 0.1, cover_thickness = 0.08 });
            // D1 has racks on the left only, starting 0.5 from the start and spaced 1.0. Over the
            // 4 m ditch this gives four racks at x 5.5, 6.5, 7.5 and 8.5.
            host.Add("es_ditch", new { DitchNameNo = "D1", DitchTypeNo = 1, DitchRoom = "", DitchIntersected = "", RackTypeLeft = Lib + "沟支架", RackStartLeft = 0.5, RackDistLeft = 1.0, InstallHeightLeft = 0.4, RackTypeRight = "", RackStartRight = 0.0, RackDistRight = 0.0, install_height_right = 0.0, ESstationCode = "ES1" });
            // Each node reads "NodeNo,X,Y,BeginEnd". The two lines at y 10 and y 9.4 run from x 5
            // to x 9, so the ditch is 4 long and 0.6 wide, which matches inside_width.
            string[] nodes = { "D1-1-1,5,10,1", "D1-1-2,9,10,0", "D1-2-1,5,9.4,0", "D1-2-2,9,9.4,2" };
            foreach (var node in nodes.Select(n => n.Split(',')))
                host.Add("es_ditch_node", new { NodeNo = node[0], DitchNameNo = "D1", BeginEnd = int.Parse(node[3]), MidX = double.Parse(node[1]), MidY = double.Parse(node[2]), OffsetX = 0.0, OffsetY = 0.0, SideType = 0, radius = 0.0, ESstationCode = "ES1" });
            // Each cable node reads "NodeNo,NodeName,node_type,Order,Layer,NodeDirection", as the
            // mapping on the next line shows. K1 runs from T1 through rack D1-L-2 to T2.
            string[] cable = { "1,T1,1,1,0,0", "2,D1-L-2,3,1,1,1", "3,T2,1,2,0,0" };
            foreach (var node in cable.Select(n => n.Split(',')))
                host.Add("es_cable", new { CableNo = "K1", NodeNo = int.Parse(node[0]), CableCode = "YJV-1", NodeName = node[1], NodeType = 1, node_type = int.Parse(node[2]), NodeDirection = int.Parse(node[5]), Order = int.Parse(node[3]), Layer = int.Parse(node[4]), CableDiameter = 50.0, Angle = 0.0, Direction = 0, IsSpline = 0, ESstationCode = "ES1" });
            // Gate of code 9 at (40, 15), the middle of the east wall. It is 4 wide.
            host.Add("es_site", new { FenceId = "G", FenceCode = "9", Name = "大门", FenceCoordinateX = 40.0, FenceCoordinateY = 15.0, Hight = 2.5, Width = 4.0, DoorType = "", ESstationCode = "ES1" });
            return host;
        }

        [Fact]
        public void PlaceESOutEquipmentPlacesEquipmentAndSiteAndReplacesEquipmentWallsAndSlabOnRerun()
        {
            // Start comes before any key-in. Records added after Start are not used here.
            var host = Substation().Start();
            host.Keyin("EBDElectricCmd PlaceESOutEquipment");
            // An empty message list means the command reported nothing while placing.
            Assert.Empty(host.Messages);

            var t1 = host.Tagged("ElectricPrjItemType", "Code", "T1");
            // T1's elements come back as base, frame and equipment, so t1[2] is the transformer
            // itself.
            Assert.Equal(new[] { "基础", "架构", "室外设备" }, t1.Select(e => Host.Prop(e, "Classification")));
            AssertPoint(11, 20, 2.5, t1[2].Origin);
            AssertPoint(12.5, 20, 3, MSUtil.GetBasePointOfCellByCellName(t1[2], "CP0"));
            AssertPoint(10.7, 20.5, 3.7, host.Tagged("ElectricPrjItemType", "Id", "ID-T1金具A-1").Single().Origin);
            // The clamps of the second type are numbered on after the two of the first.
            Assert.Equal("T1-3", Host.Prop(host.Tagged("ElectricPrjItemType", "Id", "ID-T1金具B-1").Single(), "Code"));
            // The three bases of T2 are tagged T2-1 to T2-3, and only their X values are compared.
            Assert.Equal(new[] { 18.5, 20, 21.5 }, new[] { "T2-1", "T2-2", "T2-3" }.Select(c => host.Tagged("ElectricPrjItemType", "Code", c).Single().Origin.X));

            // ESNum of the fence walls of codes 1 and 2, as the command records them.
            Assert.Equal("24.1", Host.Prop(host.Tagged("ElectricPrjItemType", "Code", "1").Single(), "ESNum"));
            Assert.Equal("15.7", Host.Prop(host.Tagged("ElectricPrjItemType", "Code", "2").Single(), "ESNum"));
            Assert.Equal(4.4, host.Tagged("ElectricPrjItemType", "Code", "9").Single().Volume, 6);
            var slab = host.Tagged("ElectricPrjItemType", "Code", "基础-1").Single();
            // The site slab carries code 基础-1 and sits on the level 变电所场地. The ditch test cuts
            // this same element.
            Assert.Equal("6912.7", Host.Prop(slab, "ESNum"));
            Assert.Equal("变电所场地", slab.Level);
            // The wire is the child list of the single element named glcs. Its count sums one
            // group per wall: 201 + 130 + 201 + 150 = 682.
            var wire = host.Elements.Single(e => e.Name == "glcs").Children;
            Assert.Equal(201 + 130 + 201 + 150, wire.Count);
            // The wire is turned like the gate, from X to the wall's direction back to its start: -Y on the gate's wall, +Y on the last.
            Assert.Equal(new[] { -1.0, 1 }, new[] { wire[201], wire.Last() }.Select(c => System.Math.Round(c.Matrix.Column(0).Y, 9)));

            // A rerun replaces every element, the bases, supports, clamps and wire too.
            int count = host.Elements.Count;
            // A second run of the same key-in must not stack copies.
            host.Keyin("EBDElectricCmd PlaceESOutEquipment");
            Assert.Single(host.Tagged("ElectricPrjItemType", "Code", "基础-1"));
            Assert.Single(host.Tagged("ElectricPrjItemType", "Code", "1"));
            Assert.Single(host.Tagged("ElectricPrjItemType", "Classification", "室外设备").Where(e => Host.Prop(e, "Code") == "T1"));
            // The total element count is unchanged, so each element was removed and placed again
            // rather than added.
            Assert.Equal(count, host.Elements.Count);

            // Ten fence records on the same outline run 1 to 10, not 1, 10, 2: the wall of code 10 closes the west side.
            var ten = new Host();
            // For i below 5 the corners are x 0 to 40 at y 0. From i 5 the corners are x 40 back
            // down to 0 at y 30. Code 10 is therefore at (0, 30), and its wall runs back to code 1
            // at (0, 0).
            for (int i = 0; i < 10; i++)
                ten.Add("es_site", new { FenceId = "F" + (i + 1), FenceCode = (i + 1).ToString(), Name = "围墙", FenceCoordinateX = i < 5 ? i * 10.0 : 90 - i * 10.0, FenceCoordinateY = i < 5 ? 0.0 : 30.0, Hight = 2.5, Width = 0.0, DoorType = "", ESstationCode = "ES1" });
            // The gate again sits mid-way along the east wall, between code 5 at (40, 0) and code
            // 6 at (40, 30).
            ten.Add("es_site", new { FenceId = "G", FenceCode = "99", Name = "大门", FenceCoordinateX = 40.0, FenceCoordinateY = 15.0, Hight = 2.5, Width = 4.0, DoorType = "", ESstationCode = "ES1" });
            ten.Start().Keyin("EBDElectricCmd PlaceESOutEquipment");
            Assert.Equal("18.1", Host.Prop(ten.Tagged("ElectricPrjItemType", "Code", "10").Single(), "ESNum"));
        }
    
        [Fact]
        public void PlaceESInEquipmentPlacesCabinetCopiesInTheBuildingRoomWithLabels()
        {
            // The host is not started yet, so the extra cabin and cabinet can still be added.
            var host = Substation();
            // Cabin C2 stands on one base, tagged with its code too; cabinet G3 goes in C2.
            host.Add("es_equipment", new { EquipmentId = "ID-C2", EquipmentCode = "C2", BaseType = Lib + "基础", BaseNum = 1, SupportFrameType = "", EquipmentType = Lib + "集装箱", ClampType1 = "", ClampType2 = "", EquipmentCoordinateX = 30.0, EquipmentCoordinateY = 15.0, OffsetX = 0.0, OffsetY = 0.0, Width = 0.0, Rotation = 0.0, ESstationCode = "ES1" });
            host.Add("es_indoor", new { CabinetNo = "G3", CabinetName = "3AH", CabinetType = Lib + "机柜", EquipmentCode = "C2", RoomName = "配电室", CabinetX = 1.0, CabinetY = 0.0, InstallH = 0.0, InstallAngle = 0.0, CabinetCopyNum = 1, CabinetCopyDirection = 0.0, CabinetCopyDistance = 0.0, ESstationCode = "ES1" });
            host.Start();
            // The outdoor command runs first so that cabins C1 and C2 exist for the indoor command
            // to place cabinets in.
            host.Keyin("EBDElectricCmd PlaceESOutEquipment");
            host.Keyin("EBDElectricCmd PlaceESInEquipment");
            Assert.Empty(host.Messages);

            var cabinets = host.Tagged("ElectricPrjItemType", "Classification", "室内机柜");
            // Ids read cabin code, CabinetNo, 室内机柜 and the copy number. G1's two copies give 1 and
            // 2.
            Assert.Equal(new[] { "C1-G1-室内机柜1", "C1-G1-室内机柜2", "C1-G2-室内机柜1", "C2-G3-室内机柜1" }, cabinets.Select(e => Host.Prop(e, "Id")));
            // G1's copies take the "/" parts as codes. G2 and G3 have no "/" and take their
            // CabinetNo.
            Assert.Equal(new[] { "1AH-进线", "2AH-出线", "G2", "G3" }, cabinets.Select(e => Host.Prop(e, "Code")));
            Assert.Equal(new[] { "1AH", "2AH", "备用", "3AH" }, cabinets.Select(e => Host.Prop(e, "Name")));
            // Room 配电室 starts at (2, 1, 0.3) of the cabin. For C1 at (30, 5), G1's (2, 3) gives
            // (34, 9), and InstallH 0.3 on top of 0.3 gives z 0.6.
            AssertPoint(34, 9, 0.6, cabinets[0].Origin);
            AssertPoint(34, 9.8, 0.6, cabinets[1].Origin);
            // G2 at (5, 0) with InstallH 0 gives (30 + 2 + 5, 5 + 1 + 0, 0.3) = (37, 6, 0.3).
            AssertPoint(37, 6, 0.3, cabinets[2].Origin);
            // In C2's room 配电室, at (2, 1, 0.3) of the cabin and not of its base.
            AssertPoint(33, 16, 0.3, cabinets[3].Origin);
            // There is one text element per cabinet copy, in the same order as the cabinets.
            var labels = host.Elements.Where(e => e.Kind == "text").ToList();
            Assert.Equal(new[] { "1AH-进线", "2AH-出线", "备用", "3AH" }, labels.Select(e => e.Text));
            AssertPoint(34.3, 8.6, 2.9, labels[0].Origin);
            Assert.Equal("机柜名称", labels[0].Name);
        }
    
        [Fact]
        public void PlaceESDitchPlacesTheDitchAndCutsItFromTheSlab()
        {
            var host = Substation().Start();
            host.Keyin("EBDElectricCmd PlaceESOutEquipment");
            // The slab volume is taken before the ditch command, so the cut below can be measured
            // against it.
            double slab = host.Tagged("ElectricPrjItemType", "Code", "基础-1").Single().Volume;
            host.Keyin("EBDElectricCmd PlaceESDitch");
            Assert.Empty(host.Messages);

            // The ground element of D1 has ESNum 1.920, which equals length 4 × inside_width 0.6 ×
            // wall_height 0.8.
            var ground = host.Tagged("ElectricPrjItemType", "Code", "D1").Single();
            Assert.Equal(new[] { "ES1-D1-电缆沟", "1.920", "变电所电缆沟" }, new[] { Host.Prop(ground, "Id"), Host.Prop(ground, "ESNum"), ground.Level });
            // The walls are the solids on the ditch level that have no instances. This filter
            // leaves out the rack cells placed on the same key-in.
            var walls = host.Elements.Where(e => e.Kind == "solid" && e.Level == "变电所电缆沟" && e.Instances.Count == 0).ToList();
            // Each side wall is 0.384, which is 4 × 0.12 thick × 0.8 high. The 0.12 matches the
            // end faces spanning 0.84 across the 0.6 inside width.
            Assert.Equal(new[] { 0.416, 0.103824, 0.103824, 0.384, 0.048, 0.384, 0.048 }, walls.Select(e => System.Math.Round(e.Volume, 6)));
            // The end faces span the walls (9.28 to 10.12) and stand 0.12 past the end nodes at x 5 and 9.
            foreach (var face in walls.Skip(1).Take(2))
                Assert.Equal(new[] { 9.28, 10.12 }, new[] { face.Children[0].Points.Min(p => p.Y), face.Children[0].Points.Max(p => p.Y) }.Select(v => System.Math.Round(v, 6)));
            // The ends stand 0.12 past the end nodes: 5 - 0.12 = 4.88 and 9 + 0.12 = 9.12.
            Assert.Equal(new[] { 4.88, 9.12 }, walls.Skip(1).Take(2).Select(e => System.Math.Round(e.Children[1].CurvePoints().Last().X, 6)));
            var racks = host.Tagged("ElectricPrjItemType", "Classification", "电缆");
            Assert.Equal(new[] { "D1-L-1", "D1-L-2", "D1-L-3", "D1-L-4" }, racks.Select(e => Host.Prop(e, "Code")));
            // The third rack is at 5 + 0.5 + 2 × 1.0 = 7.5, and its z of -0.4 is InstallHeightLeft
            // below zero.
            AssertPoint(7.5, 10, -0.4, racks[2].Origin);
            Assert.Equal("变电所电缆沟支架", racks[2].Level);
            var cut = host.Tagged("ElectricPrjItemType", "Code", "基础-1").Single();
            // The cut takes away both end faces, both side walls and the ground volume of 1.92
            // from the slab.
            Assert.Equal(slab - 2 * 0.103824 - 2 * 0.384 - 1.92, cut.Volume, 6);
            // After the cut, the slab's ESNum is refreshed to its new volume at three decimals.
            Assert.Equal(cut.Volume.ToString("f3"), Host.Prop(cut, "ESNum"));

            // Ditch D2 has racks on both sides with no spacing: one each, at the start, with Ids apart from D1's.
            var two = Substation();
            // RackDist is 0 on both sides, so each side gets a single rack at its 0.5 start.
            two.Add("es_ditch", new { DitchNameNo = "D2", DitchTypeNo = 1, DitchRoom = "", DitchIntersected = "", RackTypeLeft = Lib + "沟支架", RackStartLeft = 0.5, RackDistLeft = 0.0, InstallHeightLeft = 0.4, RackTypeRight = Lib + "沟支架", RackStartRight = 0.5, RackDistRight = 0.0, install_height_right = 0.4, ESstationCode = "ES1" });
            foreach (var node in new[] { "D2-1-1,5,20,1", "D2-1-2,9,20,0", "D2-2-1,5,19.4,0", "D2-2-2,9,19.4,2" }.Select(n => n.Split(',')))
                two.Add("es_ditch_node", new { NodeNo = node[0], DitchNameNo = "D2", BeginEnd = int.Parse(node[3]), MidX = double.Parse(node[1]), MidY = double.Parse(node[2]), OffsetX = 0.0, OffsetY = 0.0, SideType = 0, radius = 0.0, ESstationCode = "ES1" });
            two.Start().Keyin("EBDElectricCmd PlaceESOutEquipment");
            two.Keyin("EBDElectricCmd PlaceESDitch");
            // The Ids join station, ditch, ZJL or ZJR for the left or right side, and a number.
            // Each ditch counts from 1, so D2's racks do not follow on from D1's.
            Assert.Equal(new[] { "ES1-D1-ZJL-1", "ES1-D1-ZJL-2", "ES1-D1-ZJL-3", "ES1-D1-ZJL-4", "ES1-D2-ZJL-1", "ES1-D2-ZJR-1" },
                two.Tagged("ElectricPrjItemType", "Classification", "电缆").Select(e => Host.Prop(e, "Id")));
        }
    
        [Fact]
        public void PlaceESCableSweepsOneCableThroughItsNodesPortsWithItsLengthInMetres()
        {
            var host = Substation();
            // K2 has only two nodes, T1 then T2, so it has no rack between them.
            host.Add("es_cable", new { CableNo = "K2", NodeNo = 1, CableCode = "YJV-2", NodeName = "T1", NodeType = 1, node_type = 1, NodeDirection = 0, Order = 1, Layer = 0, CableDiameter = 50.0, Angle = 0.0, Direction = 0, IsSpline = 0, ESstationCode = "ES1" });
            host.Add("es_cable", new { CableNo = "K2", NodeNo = 2, CableCode = "YJV-2", NodeName = "T2", NodeType = 1, node_type = 1, NodeDirection = 0, Order = 2, Layer = 0, CableDiameter = 50.0, Angle = 0.0, Direction = 0, IsSpline = 0, ESstationCode = "ES1" });
            // Each routed node reads "NodeNo,NodeName,NodeType,node_type,NodeDirection". K3 ends
            // at cabinet 1AH-进线, so the indoor command must run before the cable command.
            string[] routed = { "1,T1,2,1,0", "2,D1-L-2,1,3,1", "3,1AH-进线,1,2,0" };
            foreach (var node in routed.Select(n => n.Split(',')))
                host.Add("es_cable", new { CableNo = "K3", NodeNo = int.Parse(node[0]), CableCode = "YJV-3", NodeName = node[1], NodeType = int.Parse(node[2]), node_type = int.Parse(node[3]), NodeDirection = int.Parse(node[4]), Order = 1, Layer = 1, CableDiameter = 50.0, Angle = 0.0, Direction = 0, IsSpline = 0, ESstationCode = "ES1" });
            // Outdoor equipment, cabinets and ditch racks must all exist before PlaceESCable looks
            // up the node names.
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESOutEquipment");
            host.Keyin("EBDElectricCmd PlaceESInEquipment");
            host.Keyin("EBDElectricCmd PlaceESDitch");
            host.Keyin("EBDElectricCmd PlaceESCable");
            Assert.Empty(host.Messages);

            var cable = host.Tagged("SSSEquipmentItemType", "Name", "K1").Single();
            // The Id joins CableCode and CableNo, and the unit is metres.
            Assert.Equal(new[] { "YJV-1-K1", "电缆", "YJV-1", "米" }, new[] { "Id", "Classification", "Code", "SSSUnit" }.Select(p => Host.Prop(cable, p)));
            // From T1's port CP1 to the rack's CP1-L, stacked 0.03 toward the rack's CP0, then to T2's port CP2.
            DPoint3d t1 = new DPoint3d(12, 20.2, 3), rack = new DPoint3d(6.17, 10, -0.4), t2 = new DPoint3d(20.4, 19, 0.5);
            // SSSNum sums the straight spans between the port points themselves, not the offset
            // path points. It is compared as text at three decimals.
            Assert.Equal((t1.Distance(rack) + rack.Distance(t2)).ToString("F3"), Host.Prop(cable, "SSSNum"));
            var path = cable.Children[1].CurvePoints();
            // Every path point sits 0.025 above its port, which is half the diameter 50 taken as
            // millimetres.
            AssertPoint(12, 20.2, 3.025, path[0]);
            AssertPoint(6.17, 10, -0.375, path[1]);
            AssertPoint(20.4, 19, 0.525, path.Last());
            Assert.Equal(5, cable.Weight);
            // A cable of two nodes runs straight from T1's port CP1 to T2's port CP2.
            Assert.Equal(t1.Distance(t2).ToString("F3"), Host.Prop(host.Tagged("SSSEquipmentItemType", "Name", "K2").Single(), "SSSNum"));
            // K3 drops from T1 to the ground and heads for the rack, whose CP0 looks 2.9 degrees below X toward the cabinet
            // 1AH-进线: within 45 degrees of X, so it bends 0.15 short of the rack's port first.
            var routedPath = host.Tagged("SSSEquipmentItemType", "Name", "K3").Single().Children[1].CurvePoints();
            // K3's second point keeps T1's x and y and drops to the ground at 0 + 0.025.
            AssertPoint(12, 20.2, 0.025, routedPath[1]);
            // It bends 0.15 short of the rack's port along X, since 6.17 - 0.15 = 6.02.
            AssertPoint(6.02, 10, -0.375, routedPath[2]);
        }
    }
}
