/*
 * Tests for DisplayConfigurationService, run against driver state held in the static Driver
 * fields. SetUp builds one Gpu per array of outputs and a single display group holding every
 * output in use, and the service derives GPU names, the driver version, EDIDs and per-output infos
 * from that. Custom EDID files live in two folders passed to the constructor: saved ones go under
 * the data folder, and preset ones sit under QuadroEdids in the root folder. Because Driver is
 * static, each test sets it up again before it asks the service anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PB_Menu.Util;
using PB_Menu.Util.Models;
using Xunit;

namespace PBMenu.Tests
{
    public class DisplayConfigurationTests
    {
        private static Edid MonitorEdid(byte serial)
        {
            // Builds a 128-byte block that starts with the standard 8-byte EDID header and has the
            // given byte at offset 12, so outputs with different display ids get different EDIDs.
            var bytes = new byte[128];
            new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 }.CopyTo(bytes, 0);
            bytes[12] = serial;
            return new Edid(bytes);
        }

        /// <summary>
        /// Every output has one mode of 1920x1080 with RefreshRate1k 59940, shown as 59.94. A
        /// disconnected output has no EDID at all.
        /// </summary>
        private static Display Output(int id, int displayId, bool connected = true, bool inUse = true) => new Display
        {
            Id = id, DisplayId = displayId, IsConnected = connected, IsInUse = inUse, Location = id,
            Edid = connected ? MonitorEdid((byte)displayId) : null, EdidDirect = connected ? MonitorEdid((byte)displayId) : null,
            ForcedEdid = 0,
            Modes = { new DisplayMode { Width = 1920, Height = 1080, RefreshRate1k = 59940 } }
        };

        private static void SetUp(string name, params Display[][] displaysPerGpu)
        {
            // BusId counts down from 10, so the first array of outputs belongs to the GPU with the
            // highest bus id.
            Driver.PhysicalGpus = displaysPerGpu.Select((d, i) => new Gpu { Name = name, BusId = 10 - i, Displays = d.ToList() }).ToArray();
            Driver.Arrangement = new[]
            {
                new DisplayGroup
                {
                    // The group runs at 3840x2160 and 60000, shown as 60.00. The tests expect this
                    // as the current config of every output in use.
                    RefreshRate1K = 60000,
                    Displays = displaysPerGpu.SelectMany(d => d).Where(d => d.IsInUse)
                        .Select(d => new DisplayConfiguration { Display = d, Width = 3840, Height = 2160 }).ToArray()
                }
            };
            // GetDriverVersion turns 47214 into "472.14": the last two digits become the part
            // after the dot.
            Driver.DriverVersion = 47214;
        }

        [Fact]
        public void GpuSupportNameAndDriverVersion()
        {
            SetUp("NVIDIA RTX A4000", new[] { Output(0, 100) });
            // This test never reads the folders, so paths that do not exist are enough.
            var service = new DisplayConfigurationService("/nowhere", "/nowhere");
            Assert.True(service.IsGpuSupported());
            Assert.Equal("NVIDIA RTX A4000", service.GetGpuName());
            Assert.Equal("472.14", service.GetDriverVersion());

            // Two GPUs of the same name are reported as "2x" followed by the name.
            SetUp("Quadro P4000", new[] { Output(0, 100) }, new[] { Output(0, 200) });
            Assert.True(service.IsGpuSupported());
            Assert.Equal("2x Quadro P4000", service.GetGpuName());

            // This GPU name is refused. The next setup shows that three GPUs are refused even
            // under a name that passes with one or two.
            SetUp("GeForce GTX 1080", new[] { Output(0, 100) });
            Assert.False(service.IsGpuSupported());
            SetUp("Quadro P4000", new[] { Output(0, 1) }, new[] { Output(0, 2) }, new[] { Output(0, 3) });
            Assert.False(service.IsGpuSupported());
            Driver.PhysicalGpus = new Gpu[0];
            // With no GPUs at all, the name is an empty string.
            Assert.Equal("", service.GetGpuName());
        }

        [Fact]
        public void CurrentEdidsAreNamedPerGpuAndMarkedCustom()
        {
            // The second output of the first GPU is connected but not in use, so it gets no EDID.
            // Each listed EDID is named by output number (Id + 1) and the GPU's position in
            // brackets.
            SetUp("Quadro P4000", new[] { Output(0, 100), Output(1, 101, inUse: false) }, new[] { Output(0, 200) });
            var edids = new DisplayConfigurationService("/nowhere", "/nowhere").GetEdids();

            Assert.Equal(new[] { "Output 1 on Quadro P4000 (1)", "Output 1 on Quadro P4000 (2)" }, edids.Select(e => e.CustomName));
            Assert.All(edids, e => Assert.Equal((3840, 2160, 60.0), (e.Width, e.Height, e.RefreshRate)));
            // The exported string is hex. IsCoo is true after parsing it back, the same flag
            // MakeCoo sets on the saved EDID in the next test.
            Assert.True(Edid.FromHex(edids[0].EdidString).IsCoo);

            SetUp("Quadro P4000", new[] { Output(2, 100) });
            // With a single GPU the bracketed GPU number is left out, and output Id 2 is named
            // Output 3.
            Assert.Equal("Output 3", new DisplayConfigurationService("/nowhere", "/nowhere").GetEdids().Single().CustomName);
        }

        [Fact]
        public void CustomEdidIsSavedListedAndDeleted()
        {
            using (var data = new TempDir())
            using (var root = new TempDir())
            {
                Directory.CreateDirectory(Path.Combine(root.Path, "QuadroEdids"));
                // The preset name part after the leading "2_" is listed as "1280x720@50 Fixed".
                // The .txt file beside it is not listed.
                root.File("QuadroEdids/2_1280x720@50_Fixed.edid", MonitorEdid(9).ToXml());
                root.File("QuadroEdids/readme.txt", "not an edid");
                var service = new DisplayConfigurationService(data.Path, root.Path);
                // 59.95 Hz is rounded to 60 in the file name of the saved EDID.
                var config = new DisplayConfigData(1920, 1200, 59.95, false, "Studio A") { EdidString = MonitorEdid(7).MakeCoo().ToHex() };

                Assert.True(service.SaveFixEdidConfig(config));
                // Saved EDIDs go to Stock Assets/CustomEdids inside the data folder.
                Assert.True(File.Exists(Path.Combine(data.Path, "Stock Assets", "CustomEdids", "1920x1200@60_Studio A.edid")));

                var listed = service.GetFixEdidConfigs().ToList();
                // Saved configs are listed before preset ones, and a listed config carries the
                // EDID hex it was saved with.
                Assert.Equal(new[] { "1920x1200@60 Studio A", "1280x720@50 Fixed" }, listed.Select(c => $"{c.Width}x{c.Height}@{c.RefreshRate} {c.CustomName}"));
                Assert.Equal(config.EdidString, listed[0].EdidString);

                Assert.True(service.DeleteFixEdidConfig(listed[0]));
                // A second delete of the same config returns false because its file is already
                // gone.
                Assert.False(service.DeleteFixEdidConfig(listed[0]));
                Assert.Equal("Fixed", service.GetFixEdidConfigs().Single().CustomName);

                // An EDID string that is not hex makes the save return false.
                Assert.False(service.SaveFixEdidConfig(new DisplayConfigData(1, 1, 1) { EdidString = "XYZ" }));
            }
        }

        [Fact]
        public void ArrangementSlotsAndOutputInfos()
        {
            using (var data = new TempDir())
            using (var root = new TempDir())
            {
                Directory.CreateDirectory(Path.Combine(root.Path, "QuadroEdids"));
                var forced = Output(1, 101);
                forced.ForcedEdid = 1;
                SetUp("Quadro P4000", new[] { Output(0, 100), forced, Output(2, 102, connected: false, inUse: false) });
                var service = new DisplayConfigurationService(data.Path, root.Path);

                // Eight slots per GPU, true for each output in the current arrangement. The
                // disconnected third output and the unused slots are false.
                Assert.Equal(new[] { true, true, false, false, false, false, false, false }, service.GetDisplayArrangementInGpu());

                var infos = service.GetDisplayInfos().ToList();
                Assert.Equal(new[] { 1, 2, 3 }, infos.Select(i => i.Index));
                // EdidPresent is true only for the second output, the one with ForcedEdid set.
                Assert.Equal(new[] { false, true, false }, infos.Select(i => i.EdidPresent));
                Assert.Equal("Output 1", infos[0].InfoString);
                Assert.Equal("Not connected. ", infos[2].HardwareInfoString);
                // The current config comes first: among the modes without EDID, among the EDIDs with one.
                Assert.Equal(new[] { "3840x2160 @60.00 (current)", "-- offline --", "1920x1080 @59.94" }, infos[0].ResConfigs.Select(c => c.ToString()));
                // With a forced EDID, the only EDID config offered is the current one, and it
                // carries that EDID's hex.
                Assert.Equal("3840x2160 @60.00 (current)", infos[1].EdidConfigs.Single().ToString());
                Assert.Equal(forced.Edid.ToHex(), infos[1].EdidConfigs[0].EdidString);
                Assert.Equal(new[] { "-- offline --" }, infos[2].ResConfigs.Select(c => c.ToString()));

                var announced = new List<string>();
                infos[0].PropertyChanged += (s, e) => announced.Add(e.PropertyName);
                // FixEdid switches which config list is offered, so the setter must announce
                // AvailableConfigDataArray for bound views to refresh.
                infos[0].FixEdid = true;
                Assert.Contains(nameof(DisplayData.AvailableConfigDataArray), announced);

                SetUp("Quadro P4000", new[] { Output(0, 100, connected: false, inUse: false) });
                // The same "Not connected. " text is produced when the only output is
                // disconnected.
                Assert.Equal("Not connected. ", service.GetDisplayInfos().Single().HardwareInfoString);
            }
        }
    }
}
