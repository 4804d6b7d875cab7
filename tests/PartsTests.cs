// Rules of the project database that the key-ins rest on: rows found by key and written back.
using System.Linq;
using milavan.BIMDesign.DB;
using Xunit;

namespace milavan.BIMDesign.Electric.Tests
{
    public class PartsTests
    {
        [Fact]
        public void ProjectRowsAreFoundByKeyAndWrittenBack()
        {
            var host = new Host();
            host.Add("route", new { route_code = "RC1", route_name = "R1", project_code = "P1", rail_point_code = "RP2" });
            host.Start();
            var route = new route();
            // GetModel loads the row with that code and returns whether one was found; is_main
            // stays null as RC1's row sets none.
            Assert.False(route.GetModel("RC9"));
            Assert.True(route.GetModel("RC1"));
            Assert.Null(route.is_main);
            route.is_main = 1;
            // Update writes RC1 back, and for RC2, a code not yet stored, adds a row, so listing
            // all routes gives R1 then R2.
            route.Update();
            new route { route_code = "RC2", route_name = "R2" }.Update();
            var rows = route.GetList("is_main = 1 OR route_code = 'RC2'");
            Assert.Equal(new[] { "R1", "R2" }, route.GetList("").Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r["route_name"]));
            // The static GetList turns the DataSet into route objects, in row order.
            Assert.Equal(new[] { "RC1", "RC2" }, DB.route.GetList(rows).Select(r => r.route_code));
            Assert.True(new route().Exists("RC2"));
        }
    }
}
