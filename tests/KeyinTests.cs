// The add-in as the host loads it, and the checks that every placement key-in makes before it installs its command.
using System;
using Xunit;

namespace milavan.BIMDesign.Electric.Tests
{
    public class KeyinTests
    {
        [Fact]
        public void LoadedAddInAnswersTestKeyin()
        {
            // Start loads the add-in, and its Test key-in shows one message box with exactly this
            // text.
            var host = new Host().Start();
            host.Keyin("EBDElectricCmd Test");
            Assert.Equal(new[] { "milavanBIMDesignOHL TestKeyin" }, host.Messages);
        }

        [Theory]
        [InlineData("PlaceESOutEquipment")]
        [InlineData("PlaceESPStationCable")]
        public void PlacementKeyinsCheckProjectRailPointFileAndModel(string command)
        {
            // The three checks run in order, each with the one setting it is about broken: a
            // missing project file, a rail point the project lacks, and RP2, to which Host
            // registered no design file.
            var host = new Host().Start();
            Environment.SetEnvironmentVariable("EBD_PROJECT", host.ProjectFile + ".missing");
            host.Keyin("EBDElectricCmd " + command);
            Environment.SetEnvironmentVariable("EBD_PROJECT", host.ProjectFile);
            Environment.SetEnvironmentVariable("EBD_RAILPOINT", "RP9");
            host.Keyin("EBDElectricCmd " + command);
            Environment.SetEnvironmentVariable("EBD_RAILPOINT", "RP2");
            host.Keyin("EBDElectricCmd " + command);
            Assert.Equal(new[] { "请先打开项目", "当前工点为空", "当前文件不是【电力系统】文件，请先打开【电力系统】文件再继续操作！！！" }, host.Messages);

            // A design file whose active model is 2D gets past the other checks and fails only the
            // 3D one.
            var flat = new Host("RP1", "plan2d.dgn").Start();
            flat.Keyin("EBDElectricCmd " + command);
            Assert.Equal(new[] { "请先激活三维模型在进行操作" }, flat.Messages);
            Assert.Empty(flat.Elements);
        }
    }
}
