// Rules of the parts the key-ins rest on: cells and solids of the KSJ replacement, item types, and the project database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using Xunit;

namespace milavan.BIMDesign.Electric.Tests
{
    public class PartsTests
    {
        static readonly string Library = Path.Combine(Host.Bin, "Template", "电力", "设备.dgnlib");

        [Fact]
        public void CellsComeFromTheLibraryAsPlacedCopiesWithWorldNamedPoints()
        {
            Assert.Null(KSJCell.CreateCellFromLib("变压器", DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, Library + ".missing"));
            Assert.Null(KSJCell.CreateCellFromLib("无此单元", DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, Library));

            var cell = KSJCell.CreateCellFromLib("变压器", new DPoint3d(10, 0, 0), DMatrix3d.RotationAroundZ(System.Math.PI / 2), new DPoint3d(2, 2, 2), true, Library);
            var cp0 = MSUtil.GetBasePointOfCellByCellName(cell, "CP0");
            Assert.Equal(new[] { 13.0, 0, 1 }, new[] { cp0.X, cp0.Y, cp0.Z }.Select(v => System.Math.Round(v, 9)));
            MSUtil.Rotate(cell, RotationMode.AROUND_Z, new DPoint3d(10, 0, 0), System.Math.PI / 2);
            MSUtil.Move(cell, new DPoint3d(0, 0, 5));
            cp0 = MSUtil.GetBasePointOfCellByCellName(cell, "CP0");
            Assert.Equal(new[] { 10.0, 3, 6 }, new[] { cp0.X, cp0.Y, cp0.Z }.Select(v => System.Math.Round(v, 9)));
            Assert.Equal(DPoint3d.Zero, MSUtil.GetBasePointOfCellByCellName(cell, "TXT"));
            var again = KSJCell.CreateCellFromLib("变压器", DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, Library);
            Assert.Equal(-1.5, MSUtil.GetBasePointOfCellByCellName(again, "CP0").Y, 9);
        }

        [Fact]
        public void SolidVolumesFollowProfileAreaPathAndOperations()
        {
            var square = KSJApplication.CreateShapeElement1(new List<DPoint3d> { new DPoint3d(0, 0, 0), new DPoint3d(2, 0, 0), new DPoint3d(2, 3, 0), new DPoint3d(0, 3, 0), new DPoint3d(0, 0, 0) });
            var slanted = KSJApplication.SweepProfileAlongPath3(square, KSJApplication.CreateLineElement2(DPoint3d.Zero, new DPoint3d(4, 0, 3)));
            Assert.Equal(6 * 3, slanted.Volume, 9);
            var disc = KSJApplication.CreateCircleElement1(DPoint3d.Zero, 0.5, DMatrix3d.FromColumns(new DVector3d(0, 1, 0), DVector3d.UnitZ, DVector3d.UnitX), CircleCreationType.Center);
            var rod = KSJApplication.SweepProfileAlongPath3(disc, KSJApplication.CreateLineElement1(new List<DPoint3d> { DPoint3d.Zero, new DPoint3d(10, 0, 0) }));
            Assert.Equal(System.Math.PI * 0.25 * 10, rod.Volume, 9);
            Assert.Equal(18 + rod.Volume, KSJApplication.SolidUnion(slanted, rod).Volume, 9);
            Assert.Equal(18 - 2 * rod.Volume, KSJApplication.SolidSubtract2(slanted, new List<Element> { rod, rod }).Volume, 9);
            Assert.Null(KSJApplication.SweepProfileAlongPath3(square, null));
        }

        [Fact]
        public void ItemTypesAreWrittenToElementsAndFoundAgainByClass()
        {
            new Host().Start();
            var cell = KSJCell.CreateCellFromLib("变压器", DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, Library);
            cell.AddToModel();
            new ElectricPrjItemType(cell) { Code = "T9", Name = "变压器" }.Attach();
            new ElectricPrjItemType(cell) { ESNum = "2" }.Attach();
            new SSSEquipmentItemType(cell) { Code = "K9" }.Attach();

            var found = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().FindAllInstance<ElectricPrjItemType>();
            var item = new ElectricPrjItemType(found.Single());
            item.Detach();
            Assert.Equal(new[] { "T9", "变压器", "2" }, new[] { item.Code, item.Name, item.ESNum });
            Assert.Same(cell, item.ItemTypeElement);
            Assert.Equal("K9", new SSSEquipmentItemType(cell).Code);
            cell.DeleteFromModel();
            Assert.False(cell.IsValid);
            Assert.Empty(Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().FindAllInstance<ElectricPrjItemType>());
        }

        [Fact]
        public void ProjectRowsAreFoundByKeyAndWrittenBack()
        {
            var host = new Host();
            host.Add("route", new { route_code = "RC1", route_name = "R1", project_code = "P1", rail_point_code = "RP2" });
            host.Start();
            var route = new route();
            Assert.False(route.GetModel("RC9"));
            Assert.True(route.GetModel("RC1"));
            Assert.Null(route.is_main);
            route.is_main = 1;
            route.Update();
            new route { route_code = "RC2", route_name = "R2" }.Update();
            var rows = route.GetList("is_main = 1 OR route_code = 'RC2'");
            Assert.Equal(new[] { "R1", "R2" }, route.GetList("").Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["route_name"]));
            Assert.Equal(new[] { "RC1", "RC2" }, DB.route.GetList(rows).Select(r => r.route_code));
            Assert.True(new route().Exists("RC2"));
        }
    }
}
