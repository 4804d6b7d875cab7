// The branches and error paths of the placement key-ins: missing main lines, routes, cells, records, building and slab.
using System.Data;
using System.Linq;
using Xunit;

namespace milavan.BIMDesign.Electric.Tests
{
    public class ErrorPathTests
    {
        const string Lib = @"电力\设备.dgnlib\";

        /// <summary>
        /// Assigns value to column in every row the DataTable.Select filter matches; the default
        /// empty filter matches all rows of the table.
        /// </summary>
        static void Set(Host host, string table, string column, object value, string where = "")
        {
            foreach (DataRow row in host.Db.Tables[table].Select(where))
                row[column] = value;
        }

        [Fact]
        public void PowerStationKeyinsPairRouteCodesWithNamesAndNeedAMainLine()
        {
            var host = RailPointTests.Station();
            // Blanking R3's code leaves three route names but two codes: the key-in reports the
            // mismatch, and only P1 and P2, both on R1, come out as equipment.
            Set(host, "route", "route_code", "", "route_name = 'R3'");
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESPowerStationEM");
            Assert.Equal(new[] { "该工点路线编码和路线名称个数不一致" }, host.Messages);
            Assert.Equal(new[] { "P1", "P2" }, host.Tagged("ElectricPrjItemType", "Classification", "设备").Select(e => Host.Prop(e, "Code")));

            var noMain = RailPointTests.Station();
            // With no route marked main, both key-ins stop at the same message and place nothing.
            Set(noMain, "route", "is_main", 0);
            noMain.Start();
            noMain.Keyin("EBDElectricCmd PlaceESPowerStationEM");
            noMain.Keyin("EBDElectricCmd PlaceESPStationDitch");
            Assert.Equal(new[] { "该车站无正线", "该车站无正线" }, noMain.Messages);
            Assert.Empty(noMain.Elements);

            // R2 has no code: R1 is the one main line, and P3, 2 right of side line R3, is measured from it.
            // PD1 starts at no equipment; PD2 is laid all the same.
            var oneMain = RailPointTests.Station();
            Set(oneMain, "route", "route_code", "", "route_name = 'R2'");
            Set(oneMain, "power_station_ditch", "EquipmentCodeStart", "X", "DitchNameNo = 'PD1'");
            oneMain.Start();
            oneMain.Keyin("EBDElectricCmd PlaceESPowerStationEM");
            oneMain.Keyin("EBDElectricCmd PlaceESPStationDitch");
            // Each key-in reports the mismatch once and then still places its elements.
            Assert.Equal(new[] { "该工点路线编码和路线名称个数不一致", "该工点路线编码和路线名称个数不一致" }, oneMain.Messages);
            // Measured from R1 rather than R2, P3 keeps its Y of 8 but stands at 11, not the 10 it
            // gets in the full station.
            Host.AssertPoint(100, 8, 11, oneMain.Tagged("ElectricPrjItemType", "Code", "P3").Single().Origin);
            // The three ducts of PD2 (DitchOffsetNum 3) are the solids on the Default level.
            Assert.Equal(3, oneMain.Elements.Count(e => e.Kind == "solid" && e.Level == "Default"));
        }

        [Fact]
        public void SectionAndTunnelKeyinsSkipWhatTheyCannotPlace()
        {
            var host = RailPointTests.Station();
            // A tunnel-equipment row whose model is not in the library: the key-in shows "没取到族库"
            // once and still places the other two rows, a base and a box at K0+400 and a box at
            // K0+450, three elements in all.
            host.Add("tunnel_equipment", new { Station = "K0+500", LeftRight = 2, InsideDepth = 0.0, InstHeight = 0.0, EquipmentRotation = 0.0, BaseModelType = "", EQModelType = Lib + "无此设备", tunnel_code = "TN1" });
            // B1, the first section-equipment row, loses its offset.
            host.Db.Tables["power_section_equipment"].Rows[0]["offset_distance"] = System.DBNull.Value;
            host.Add("power_section_cable", new { cable_no = "L2", route_name = "R1", equipment_no = "箱2", node_station = "K0+600", left_right = 0, rail_point_code = "RP2" });
            host.Start();

            host.Keyin("EBDElectricCmd PlaceESTunnelEQ");
            Assert.Equal(new[] { "没取到族库" }, host.Messages);
            Assert.Equal(3, host.Elements.Count);

            // B1 has no offset: the run stops there, so B2 is not placed.
            host.Messages.Clear();
            host.Keyin("EBDElectricCmd PlaceESQuJianShebei");
            // The text after the colon is the message .NET gives for reading the value of an empty
            // Nullable.
            Assert.Equal(new[] { "创建信号区间设备模型失败: Nullable object must have a value." }, host.Messages);
            Assert.Empty(host.Tagged("ElectricPrjItemType", "Code", "B2"));

            // Cable L2 has one row, an odd count, so it is not drawn.
            host.Keyin("EBDElectricCmd PlaceTXDianLan");
            Assert.Empty(host.Tagged("CommunicationPrjItemType", "Code", "L2"));
        }

        [Fact]
        public void SubstationKeyinsNeedTheBuildingAndTheSlab()
        {
            // The default workspace, RP1 with substation ES1, plus one cabinet and one ditch
            // recorded for ES1.
            var host = new Host();
            host.Add("es_indoor", new { CabinetNo = "G1", CabinetName = "1AH", CabinetType = Lib + "机柜", EquipmentCode = "C1", RoomName = "配电室", CabinetX = 0.0, CabinetY = 0.0, InstallH = 0.0, InstallAngle = 0.0, CabinetCopyNum = 1, CabinetCopyDirection = 0.0, CabinetCopyDistance = 0.0, ESstationCode = "ES1" });
            host.Add("es_ditch", new { DitchNameNo = "D1", DitchTypeNo = 1, DitchRoom = "", DitchIntersected = "", RackTypeLeft = "", RackStartLeft = 0.0, RackDistLeft = 0.0, InstallHeightLeft = 0.0, RackTypeRight = "", RackStartRight = 0.0, RackDistRight = 0.0, install_height_right = 0.0, ESstationCode = "ES1" });
            host.Start();
            host.Keyin("EBDElectricCmd PlaceESInEquipment");
            host.Keyin("EBDElectricCmd PlaceESDitch");
            // Both key-ins stop without a message and without placing anything, neither the
            // cabinet nor the ditch.
            Assert.Empty(host.Messages);
            Assert.Empty(host.Elements);
        }
    }
}
