/*
 * Exercises the startup path end to end through a RemoteControl harness and the services it
 * exposes: a loopback status round trip, launching a custom application, the test-pattern overlay
 * form, the info section built from configured adapters and drives, and the status provider's own
 * drive refresh. Several tests depend on the real sockets, screens and disks of the machine.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using PB_Menu.Util;
using PB_Menu.ViewModels;
using Sellaza.Testpattern;
using Xunit;

namespace PBMenu.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupRunsTheRemoteControlOnLoopbackAndStopsCleanly()
        {
            using (var remote = new RemoteControl())
            {
                remote.Send("StatusRequest");
                // Receive waits for a reply that contains the loopback address, and a missing
                // reply becomes an empty string, so the test fails on this assertion.
                Assert.Contains("\"IpAddress\":\"127.0.0.1\"", remote.Receive(r => r.Contains("\"IpAddress\":\"127.0.0.1\"")) ?? "");
            }

            // Both ports are free again.
            new UdpClient(RemoteControl.ServiceEndPoint).Dispose();
            // Binding a UdpClient to an endpoint throws if a socket still holds it, so these two
            // lines pass only once disposing the harness has released both ports.
            new UdpClient(new IPEndPoint(IPAddress.Any, 8992)).Dispose();
        }

        [Fact]
        public void MenuStartsCustomApplications()
        {
            using (var remote = new RemoteControl())
            {
                var marker = Path.Combine(remote.Data.Path, "ran.txt");
                var app = FakeInstall.Script(Path.Combine(remote.Data.Path, "apps", "viewer"), marker);

                // The assertion below expects the marker file to end up holding app's path, which
                // shows that the script really ran.
                remote.Startup.RunApplicationService.RunCustomApplication(app);

                InstallationTests.WaitFor(() => File.Exists(marker));
                Assert.Equal(app, File.ReadAllText(marker).Trim());
            }
        }

        [Fact]
        public void TestPatternOverlayCoversTheScreensAndCloses()
        {
            var config = ConfigProviderTests.Fresh();
            config.SaveTestpatternInfo(true, true, false);
            using (var service = new TestPatternService(config, new SystemStatusProvider()))
            {
                service.ShowTestPatternOverlay((int)PatternKind.ColorBars);

                // Single() also checks that the overlay is the only open form, so a form left open
                // by another test fails here.
                var form = Application.OpenForms.Cast<Form>().Single();
                // The union of all screen bounds, for example two 1920x1080 screens side by side
                // giving 3840x1080, must match both the form and its background image.
                var bounds = Screen.AllScreens.Select(s => s.Bounds).Aggregate(Rectangle.Union);
                Assert.True(form.Visible && form.TopMost);
                Assert.Equal(bounds, form.Bounds);
                Assert.Equal(bounds.Size, form.BackgroundImage.Size);

                service.HideTestPatternOverlay();
                Assert.Empty(Application.OpenForms);
            }
        }

        [Fact]
        public void InfoSectionShowsTheChosenAdaptersAndDrivesWithStatus()
        {
            var config = ConfigProviderTests.Fresh();
            var status = new SystemStatusProvider();
            status.UpdateSystemStatus();
            config.SaveInfoSectionAdapter(0, "lo");
            config.SaveInfoSectionAdapter(2, "eth42");
            config.SaveInfoSectionDiskDrives(1, "/");
            using (var info = new InfoSectionViewModel(status, config))
            {
                // Only the saved slots 0 and 2 appear, and an adapter name absent from the status
                // is reported as not found.
                Assert.Equal(new[] { "lo: 127.0.0.1 (connected)", "eth42: not found" }, info.Adapters);
                Assert.Matches(@"^/: [0-9.,]+ GB free of [0-9.,]+ GB$", info.Drives.Single());

                // Saving an empty name clears slot 2, and the existing view model's Adapters
                // reflects this without being rebuilt.
                config.SaveInfoSectionAdapter(2, "");
                Assert.Equal(new[] { "lo: 127.0.0.1 (connected)" }, info.Adapters);
            }
        }

        [Fact]
        public void StatusProviderReadsTheDrivesItselfWithinItsPeriod()
        {
            using (var status = new SystemStatusProvider())
            using (var arrived = new ManualResetEventSlim())
            using (status.Drives.Connect().Subscribe(_ => arrived.Set()))
            {
                // Waits at most one refresh period plus two seconds for the drive list to change,
                // without any call to UpdateSystemStatus.
                Assert.True(arrived.Wait(SystemStatusProvider.RefreshPeriod + TimeSpan.FromSeconds(2)));
                Assert.NotEmpty(status.Drives.Items);
            }
        }
    }
}
