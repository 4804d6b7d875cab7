// EBDElectricCmd CreateESStationFile: the dialog lists the active rail point's models; OK creates and registers the ticked files.
using System.IO;
using System.Linq;
using System.Windows.Forms;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.UI;
using Xunit;

namespace milavan.BIMDesign.Electric.Tests
{
    public class CreateESStationFileTests
    {
        /// <summary>
        /// Types the key-in and, when its dialog opens, records the dialog's title followed by each
        /// item of modelList, with " √" added to the ticked ones, then clicks the named button; the
        /// result stays null if no dialog opened.
        /// </summary>
        static string[] Answer(Host host, string button)
        {
            string[] listed = null;
            host.Keyin("EBDElectricCmd CreateESStationFile", form =>
            {
                var list = (CheckedListBox)form.Controls.Find("modelList", true)[0];
                listed = new[] { form.Text }.Concat(list.Items.Cast<object>().Select((item, i) => item + (list.GetItemChecked(i) ? " √" : ""))).ToArray();
                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
            });
            return listed;
        }

        [Fact]
        public void OkCreatesTheTickedSubstationFilesAndCancelChangesNothing()
        {
            var host = new Host();
            host.Add("es_station", new { ESstationCode = "ES1", ESstationName = "一号变电所", rail_point_code = "RP1" });
            host.Add("es_station", new { ESstationCode = "ES2", ESstationName = "二号变电所", rail_point_code = "RP1" });
            host.Start();
            string project = File.ReadAllText(host.ProjectFile);

            // Host already registered ES1 to RP1, and of RP1's two substations only ES2 comes
            // ticked; Cancel must leave the project file as written and create no RP1 folder.
            Assert.Equal(new[] { "创建电力系统文件", "ES1  一号变电所", "ES2  二号变电所 √" }, Answer(host, "cancelButton"));
            Assert.Equal(project, File.ReadAllText(host.ProjectFile));
            Assert.False(Directory.Exists(Path.Combine(host.Dir, "RP1")));

            // OK with the default ticks creates RP1\ES2.dgn as a copy of the 3D seed in the
            // template folder and registers it beside ES1.
            Answer(host, "okButton");
            string created = Path.Combine(host.Dir, "RP1", "ES2.dgn");
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Bin, "Template", "seed3d.dgn")), File.ReadAllText(created));
            var railPoint = ProjectManager.Instance.ActiveRailPoint;
            Assert.True(railPoint.FileExist(CivilTypes.电力系统, created));
            Assert.Equal(new[] { "ES1", "ES2" }, railPoint.GetNavFileObjectFromCivilType(CivilTypes.电力系统).Select(f => f.milavanCode));
        }

        [Fact]
        public void OtherRailPointsListTheirElectricSystem()
        {
            var host = new Host("RP2", "plan2d.dgn");
            // With nav_file emptied, RP2's one entry, its code and its name plus 电力系统, comes
            // ticked, and OK creates RP2\RP2.dgn.
            host.Db.Tables["nav_file"].Clear();
            host.Start();
            Assert.Equal(new[] { "创建电力系统文件", "RP2  二号车站电力系统 √" }, Answer(host, "okButton"));
            Assert.True(File.Exists(Path.Combine(host.Dir, "RP2", "RP2.dgn")));
        }
    }
}
