/*
 * Integration tests for the remote control handlers as the program starts them. They use the
 * RemoteControl fixture, which exchanges messages over loopback UDP, owns temporary Data and
 * Content folders and exposes the Startup object with its config, installation helpers and health
 * items. As the replies show, a message is a parenthesised comma list: PbRemoting, an address, a
 * command, then arguments. Requests that open a TCP transfer name a TcpPeer's port, and the peer
 * reads until a given marker. Barrier and WaitPastRequestThrottle encode the handlers' timing
 * rules, and the last test checks PbRemotingTcpConnection alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using PB_Menu.Util;
using PB_Menu.Util.PbRemote;
using Xunit;

namespace PBMenu.Tests
{
    /// <summary>
    /// The remote control as the program starts it, driven over loopback UDP and TCP.
    /// </summary>
    public class RemoteControlTests
    {
        /// <summary>
        /// A reply names the answering machine's address, which for this fixture is the loopback
        /// address.
        /// </summary>
        private static bool FromLoopback(string reply) => reply.Contains("127.0.0.1");

        /// <summary>
        /// Install and log requests within two seconds of the last one, or of the handler's
        /// creation, are dropped without answer, so these tests start after that time.
        /// </summary>
        private static void WaitPastRequestThrottle() => System.Threading.Thread.Sleep(2100);

        /// <summary>
        /// Handlers run one message at a time, so once a status reply arrives every request sent
        /// before it has been handled.
        /// </summary>
        private static string Barrier(RemoteControl remote)
        {
            // Only a JSON reply naming the loopback machine counts, so leftover replies to earlier
            // requests are skipped.
            remote.Send("StatusRequest");
            return remote.Receive(r => r.StartsWith("{") && r.Contains("\"IpAddress\":\"127.0.0.1\""));
        }

        private static string InstallPb(RemoteControl remote, string name)
        {
            // Data.File creates the exe and returns its path. The scan root is the whole Data
            // folder, so every folder created there with PandorasBox.exe is listed.
            var folder = Path.GetDirectoryName(remote.Data.File(name + "/PandorasBox.exe"));
            remote.Startup.PbUtil.ReadPandorasBoxInfoFromPath(remote.Data.Path);
            return folder;
        }

        [Fact]
        public void StatusReplyCarriesTheMachineState()
        {
            // The callback sets the static driver state that the GPU fields of the status reply
            // are read from.
            using (var remote = new RemoteControl(startup =>
            {
                Driver.PhysicalGpus = new[] { new Gpu { Name = "Quadro P4000" } };
                Driver.Arrangement = new DisplayGroup[0];
                Driver.DriverVersion = 47214;
            }))
            {
                InstallPb(remote, "Pandoras Box 8.2.1");
                remote.Startup.PbUtil.SavePandorasBoxSettings("Pandoras Box 8.2.1", 5, true);
                remote.Startup.Config.ForceDpiScaling = true;
                // A health item under the loopback address supplies the Fps field, which the reply
                // gives as the string "50".
                remote.Startup.HealthItems[IPAddress.Loopback] = new PbHealthItem("127.0.0.1", 50, 1, 1, false, DateTime.Now);

                var status = JObject.Parse(Barrier(remote));

                Assert.Equal(Environment.MachineName, (string)status["PcName"]);
                Assert.Equal(("Quadro P4000", "472.14"), ((string)status["GpuName"], (string)status["GpuDriverVersion"]));
                Assert.Equal(("Pandoras Box 8.2.1", 5), ((string)status["PbVersion"], (int)status["Domain"]));
                // With no Widget Designer installed, WdVersion is empty. An empty arrangement
                // reports IsMosaic as false.
                Assert.Equal(("", true, false, "50"), ((string)status["WdVersion"], (bool)status["IsDpiScaleForced"], (bool)status["IsMosaic"], (string)status["Fps"]));
                // DiskInfo lists the drives, which on Unix include the root "/".
                Assert.Contains("/", (string)status["DiskInfo"]);
                Assert.Matches("^[0-9]+x[0-9]+$", (string)status["Resolutions"][0]);
                Assert.False(string.IsNullOrEmpty((string)status["OsVersion"]) || string.IsNullOrEmpty((string)status["MenuVersion"]));
            }
        }

        [Fact]
        public void VersionsAndDeviceDetailsAnswerTheAskingAddress()
        {
            using (var remote = new RemoteControl())
            {
                InstallPb(remote, "PB 9");
                // The argument is the address replies go to, and it follows PbRemoting in the
                // reply. The installed version names come after the replying address, and the list
                // ends with an empty item.
                remote.Send("PBInstalledVersionsRequest", "10.9.8.7");
                Assert.NotNull(remote.Receive(r => r == "(PbRemoting,10.9.8.7,PBInstalledVersionsReply,127.0.0.1,PB 9,)"));

                remote.Send("PBDeviceDetailsRequest", "10.9.8.7");
                var reply = remote.Receive(r => r.StartsWith("(PbRemoting,10.9.8.7,PBDeviceDetailsReply,") && FromLoopback(r));
                // The JSON starts at the first brace, and the closing parenthesis of the message
                // is trimmed off.
                var details = JObject.Parse(reply.Substring(reply.IndexOf('{')).TrimEnd(')'));
                Assert.True((long)details["TotalMemory"] >= (long)details["FreeMemory"] && (long)details["FreeMemory"] > 0);
                Assert.Contains(details["NetworkInfos"], n => (string)n["IpAddress"] == "127.0.0.1");
                Assert.Contains(details["DiskDrives"], d => (string)d["DisplayName"] == "/");
            }
        }

        [Fact]
        public void RequestsWithoutAValidAddressAndOutputRequestsAreNotAnswered()
        {
            using (var remote = new RemoteControl())
            {
                remote.Send("PBDeviceDetailsRequest");
                remote.Send("PBInstalledVersionsRequest", "not-an-ip");
                remote.Send("ScreenCalAll");
                remote.Send("SetOutputMode", "1");
                // A status request naming another machine's address is not answered either.
                remote.SendText("(PbRemoting,10.1.1.1,StatusRequest)");

                remote.Send("StatusRequest");
                // The first reply to arrive must answer this last status request, so none of the
                // requests before it produced a reply.
                Assert.StartsWith("{", remote.Receive(r => true));
                // Refused requests are logged to logs/PB_Menu.log in the data folder.
                var log = File.ReadAllText(Path.Combine(remote.Data.Path, "logs", "PB_Menu.log"));
                Assert.Contains("PBDeviceDetailsRequest: Argument missing", log);
                Assert.Contains("PBInstalledVersionsRequest : Arguments type error (deviceIpAddress)", log);
            }
        }

        [Fact]
        public void StartAndCloseReachTheApplications()
        {
            using (var remote = new RemoteControl())
            {
                var marker = Path.Combine(remote.Data.Path, "ran.txt");
                var installs = Path.Combine(remote.Data.Path, "installs");
                var wd = FakeInstall.ScriptInstalls(installs, marker);
                remote.Startup.PbUtil.ReadPandorasBoxInfoFromPath(installs);
                var running = Path.Combine(remote.Data.Path, "running");
                // Processes named like the client and Widget Designer exes are already running,
                // each given the argument 30.
                var runningClient = Process.Start(FakeInstall.CopyOfSleep(Path.Combine(running, "PandorasBoxClient")), "30");
                var runningWd = Process.Start(FakeInstall.CopyOfSleep(Path.Combine(running, "PB_Widget_Designer")), "30");

                // One close at a time: under Mono, listing the processes fails for one that exits
                // meanwhile.
                remote.Send("PBClose");
                // PBClose must end the running client within five seconds before the next close is
                // sent.
                Assert.True(runningClient.WaitForExit(5000));
                remote.Send("CloseWidgetDesigner");
                Assert.True(runningWd.WaitForExit(5000));

                // With master selected, PBStartMaster starts PandorasBox.exe. Each start adds one
                // line to the marker, so line counts show the order of starts.
                remote.Startup.PbUtil.SavePandorasBoxSettings("PB 9", 1, true);
                remote.Send("PBStartMaster");
                InstallationTests.WaitFor(() => File.Exists(marker));
                // Switching to client makes PBStartClientAll start PandorasBoxClient.exe as the
                // second line.
                remote.Startup.PbUtil.SavePandorasBoxSettings("PB 9", 1, false);
                // Mode 4 makes the Widget Designer start with "STARTWDU", as the third marker line
                // shows.
                remote.Startup.WdUtil.SaveWidgetDesignerSettings(wd, 4);
                remote.Send("PBStartClientAll");
                InstallationTests.WaitFor(() => File.ReadAllLines(marker).Length == 2);
                remote.Send("StartWidgetDesigner");
                InstallationTests.WaitFor(() => File.ReadAllLines(marker).Length == 3);
                Assert.Equal(new[] { "PandorasBox.exe", "PandorasBoxClient.exe", "PB_Widget_Designer.exe STARTWDU" }, File.ReadAllLines(marker).Select(l => Path.GetFileName(l.Trim())));
            }
        }

        [Fact]
        public void SetVersionAndSettingsChangeTheSelection()
        {
            using (var remote = new RemoteControl())
            {
                var folder = InstallPb(remote, "PB 9");
                var config = remote.Startup.Config;

                // The arguments end up as domain 4, master false, delay 20 and auto-start true, as
                // the assertion after the barrier reads them. The domain also reaches the
                // WithDomain shortcut.
                remote.Send("SetPandorasBoxVersion", "PB 9");
                remote.Send("SetPandorasBoxSettings", "PB 9", "1", "4", "20", "true", "false");
                // Barrier ensures both messages were handled before the config is read.
                Barrier(remote);
                Assert.Equal((Path.Combine(folder, "PandorasBox.exe"), 4, false, 20, true), (config.PbSystemPath, config.PbSystemDomain, config.PbSystemModeIsMaster, config.PbAutoStartDelay, config.PbAutoStartEnabled));
                Assert.Equal("-domain:4", FakeInstall.Shortcut(Path.Combine(remote.Data.Path, "PandorasBoxWithDomain.lnk"))["Arguments"]);

                // These four are malformed: a non-number where a number belongs, too few
                // arguments, three arguments where the accepted form has four, and a non-number
                // delay. None of them may change the config.
                remote.Send("SetPandorasBoxSettings", "PB 9", "x", "4", "20", "true", "false");
                remote.Send("SetPandorasBoxSettings", "PB 9", "1");
                remote.Send("SetWidgetDesignerSettings", "None", "2", "5");
                remote.Send("SetWidgetDesignerSettings", "None", "2", "five", "true");
                Barrier(remote);
                Assert.Equal((4, 20), (config.PbSystemDomain, config.PbAutoStartDelay));

                // A Widget Designer path is stored directly so that the next accepted message can
                // be seen to clear it by selecting "None".
                config.SaveWidgetDesignerInfo("/wd/PB_Widget_Designer.exe", 3, false, 10, false, false, "");
                remote.Send("SetWidgetDesignerSettings", "None", "2", "5", "true");
                Barrier(remote);
                Assert.Equal(("", 2, 5, true), (config.WdPath, config.WdMode, config.WdAutoStartDelay, config.WdAutoStartEnabled));
                // An unknown version name leaves the path empty and keeps mode 2.
                remote.Send("SetWidgetDesignerVersion", "WD 0");
                Barrier(remote);
                Assert.Equal(("", 2), (config.WdPath, config.WdMode));
            }
        }

        /// <summary>
        /// Sends the installer for "PB_Installer_V9.exe" (without setting the version), or only its
        /// first half before ending the transfer, and returns the TCP feedback up to the end.
        /// </summary>
        private static string SendInstaller(RemoteControl remote, byte[] installer, bool cutShort = false)
        {
            using (var peer = new RemoteControl.TcpPeer())
            {
                // Install requests within two seconds of the handler's creation are dropped, so
                // this waits first.
                WaitPastRequestThrottle();
                // The first four arguments are the reply address, the peer's port, the installer
                // file name and its size in bytes.
                remote.Send("PbAppInstallRequest", "127.0.0.1", peer.Port, "PB_Installer_V9.exe", installer.Length, "true", "false", "PandorasBox", "0", "1", "false");
                Assert.True(peer.Accepted.Wait(10000));
                // Cut short, only half the bytes are written, and the sending side is shut down so
                // the receiver sees the stream end early.
                var sent = cutShort ? installer.Length / 2 : installer.Length;
                peer.Accepted.Result.GetStream().Write(installer, 0, sent);
                if (cutShort) peer.Accepted.Result.Client.Shutdown(SocketShutdown.Send);
                var feedback = Encoding.ASCII.GetString(peer.ReadUntil("PbInstallationCompleteFeedback"));
                // PbInstallerFeedback reports the number of bytes received.
                Assert.Contains($"PbInstallerFeedback,127.0.0.1,PB_Installer_V9.exe,{sent})", feedback);
                // The received file is removed from Content/Versions in every outcome, and the
                // helper returns only after that has happened.
                InstallationTests.WaitFor(() => !File.Exists(Path.Combine(remote.Content.Path, "Versions", "PB_Installer_V9.exe")));
                return feedback;
            }
        }

        [Fact]
        public void InstallerSignedByTheVendorIsVerifiedAndRun()
        {
            using (var remote = new RemoteControl())
            using (var files = new TempDir())
            {
                // Builds a signed exe whose subject is the full name of the company the handler
                // accepts.
                var installer = File.ReadAllBytes(FakeInstall.SignedExe(Path.Combine(files.Path, "setup.exe"),
                    "CN=Zenrolio Digital Systems Canada Inc., O=Zenrolio Digital Systems Canada Inc., L=Kitchener, S=Ontario, C=CA"));
                var feedback = SendInstaller(remote, installer);
                Assert.Contains($"PbVerifyInstallerFeedback,127.0.0.1,PB_Installer_V9.exe,{installer.Length})", feedback);
                Assert.Contains($"PbInstallerReceivedFeedback,127.0.0.1,PB_Installer_V9.exe,{installer.Length})", feedback);
                // A verified and completed install ends with result 0.
                Assert.Contains("PbInstallationCompleteFeedback,127.0.0.1,0,", feedback);
            }
        }

        /// <summary>
        /// Unsigned, signed by a company whose name only starts like the vendor's, or ended before
        /// the whole file arrived (then not verified at all).
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("CN=Zenrolio Digital Systems Canada Inc. Reseller, O=Zenrolio Digital Systems Canada Inc. Reseller, L=Kitchener, S=Ontario, C=CA", false)]
        [InlineData(null, true)]
        public void InstallerNotWhollyReceivedOrNotSignedByTheVendorIsRefusedAndDeleted(string signer, bool cutShort)
        {
            using (var remote = new RemoteControl())
            using (var files = new TempDir())
            {
                // An unsigned installer is 20000 bytes of the repeating sequence 0 to 255.
                var installer = signer == null
                    ? Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray()
                    : File.ReadAllBytes(FakeInstall.SignedExe(Path.Combine(files.Path, "setup.exe"), signer));
                var feedback = SendInstaller(remote, installer, cutShort);
                // Verification is reported only when the whole file arrived.
                Assert.Equal(!cutShort, feedback.Contains("PbVerifyInstallerFeedback"));
                // Refusal ends with result -100, and the file is never reported as received.
                Assert.Contains("PbInstallationCompleteFeedback,127.0.0.1,-100,", feedback);
                Assert.DoesNotContain("PbInstallerReceivedFeedback", feedback);
            }
        }

        [Fact]
        public void InstallerNameOutsideTheVersionsFolderIsRefusedBeforeTransfer()
        {
            using (var remote = new RemoteControl())
            using (var peer = new RemoteControl.TcpPeer())
            {
                WaitPastRequestThrottle();
                // A name that climbs out of the Versions folder is refused with -100 before any
                // connection is made, so the peer never accepts one.
                remote.Send("PbAppInstallRequest", "127.0.0.1", peer.Port, "../../evil.exe", 10, "true", "true", "PandorasBox", "0", "1", "false");
                Assert.NotNull(remote.Receive(r => r.StartsWith("(PbRemoting,127.0.0.1,PbInstallationCompleteFeedback,127.0.0.1,-100,../../evil.exe,10)")));
                Assert.False(peer.Accepted.IsCompleted);
            }
        }

        [Fact]
        public void CloseInstallerConnectionStopsTheTransferAndDeletesThePartialFile()
        {
            using (var remote = new RemoteControl())
            using (var peer = new RemoteControl.TcpPeer())
            {
                WaitPastRequestThrottle();
                remote.Send("PbAppInstallRequest", "127.0.0.1", peer.Port, "PB_Installer_V9.exe", 100000, "true", "true", "PandorasBox", "0", "1", "false");
                Assert.True(peer.Accepted.Wait(10000));
                // Sends 1000 of the announced 100000 bytes and waits for progress feedback, so the
                // partial file exists before the close.
                peer.Accepted.Result.GetStream().Write(new byte[1000], 0, 1000);
                peer.ReadUntil("PbInstallerFeedback");
                var partial = Path.Combine(remote.Content.Path, "Versions", "PB_Installer_V9.exe");
                Assert.True(File.Exists(partial));

                // Closing the installer connection stops the transfer, and the barrier ensures
                // that happened before the file is checked.
                remote.Send("CloseInstallerConnection", "127.0.0.1");
                Barrier(remote);
                Assert.False(File.Exists(partial));
            }
        }

        [Fact]
        public void UninstallRemovesAKnownVersionAndRefusesAnUnknownOne()
        {
            using (var remote = new RemoteControl())
            using (var peer = new RemoteControl.TcpPeer())
            using (var unknownPeer = new RemoteControl.TcpPeer())
            using (var noUninstallerPeer = new RemoteControl.TcpPeer())
            {
                var previous = Directory.GetCurrentDirectory();
                // The install roots resolve against the current directory, which the finally block
                // restores.
                Directory.SetCurrentDirectory(remote.Data.Path);
                try
                {
                    // Under Mono the program-files root is empty, so the install roots are relative.
                    var folder = Path.GetDirectoryName(remote.Data.File("Zenrolio/Pandoras Box 9/PandorasBox.exe"));
                    FakeInstall.Script(Path.Combine(folder, "Uninstall.exe"), Path.Combine(remote.Data.Path, "uninstalled.txt"));

                    // A version that is not installed is only acknowledged with
                    // UninstallRequestReceived.
                    remote.Send("PbAppUninstallRequest", "127.0.0.1", unknownPeer.Port, "PandorasBox", "Pandoras Box 1");
                    Assert.Contains("UninstallRequestReceived,PandorasBox,Pandoras Box 1)", Encoding.ASCII.GetString(unknownPeer.ReadUntil("UninstallRequestReceived")));

                    // Without an uninstaller the request fails, and later requests are still handled.
                    remote.Data.File("Zenrolio/Pandoras Box 8/PandorasBox.exe");
                    remote.Send("PbAppUninstallRequest", "127.0.0.1", noUninstallerPeer.Port, "PandorasBox", "Pandoras Box 8");
                    // An install folder without an uninstaller ends with False.
                    Assert.EndsWith("UninstallationCompleteFeedback,PandorasBox,Pandoras Box 8,False)", Encoding.ASCII.GetString(noUninstallerPeer.ReadUntil("UninstallationCompleteFeedback")));

                    remote.Send("PbAppUninstallRequest", "127.0.0.1", peer.Port, "PandorasBox", "Pandoras Box 9");
                    var feedback = Encoding.ASCII.GetString(peer.ReadUntil("UninstallationCompleteFeedback"));
                    // The uninstaller runs with /S and "_?=" followed by the folder. The folder is
                    // gone afterwards, and the result is True.
                    Assert.Contains("(PbRemoting,127.0.0.1,UninstallingFeedback,PandorasBox,Pandoras Box 9)", feedback);
                    Assert.EndsWith("(PbRemoting,127.0.0.1,UninstallationCompleteFeedback,PandorasBox,Pandoras Box 9,True)", feedback);
                    Assert.False(Directory.Exists(folder));
                    Assert.Contains("Uninstall.exe /S _?=" + folder, File.ReadAllText(Path.Combine(remote.Data.Path, "uninstalled.txt")));
                }
                finally
                {
                    Directory.SetCurrentDirectory(previous);
                }
            }
        }

        [Fact]
        public void LogsAreZippedAndSentThenTheCompletionMessage()
        {
            using (var remote = new RemoteControl())
            using (var peer = new RemoteControl.TcpPeer())
            {
                var folder = InstallPb(remote, "PB 9");
                // PbLogRequest zips the logs folder of the selected installation, and this file is
                // its only entry.
                remote.Data.File("PB 9/logs/pb.log", "frame 1 ok");
                remote.Startup.PbUtil.SavePandorasBoxVersion("PB 9");
                WaitPastRequestThrottle();

                remote.Send("PbLogRequest", "127.0.0.1", peer.Port, "x");
                var received = peer.ReadUntil("PbSendLogComplete");
                var text = Encoding.ASCII.GetString(received);
                // The zip comes first on the stream and the completion message follows it, so the
                // first "(PbRemoting," marks where the zip ends.
                var zipLength = text.IndexOf("(PbRemoting,", StringComparison.Ordinal);
                using (var zip = new ZipArchive(new MemoryStream(received, 0, zipLength)))
                {
                    Assert.Equal("frame 1 ok", new StreamReader(zip.GetEntry("pb.log").Open()).ReadToEnd());
                }
                // The TCP completion message names the folder that was zipped.
                Assert.StartsWith($"(PbRemoting,127.0.0.1,PbSendLogComplete,127.0.0.1,{Path.Combine(folder, "logs")},", text.Substring(zipLength));
                // The completion is also announced over UDP.
                Assert.NotNull(remote.Receive(r => r.Contains("PbSendLogComplete")));

                // The log shortcut leads to a folder that is gone: nothing to zip, and the requester is told.
                new ShortcutLinkService().CreateShortCut("Logs", Path.Combine(folder, "logs"), Path.Combine(folder, "moved"), folder, "");
                WaitPastRequestThrottle();
                remote.Send("PbLogRequest", "127.0.0.1", peer.Port, "x");
                Assert.NotNull(remote.Receive(r => r == "(PbRemoting,127.0.0.1,GatherLogCloseConnection,127.0.0.1,Connection Error,1)"));
            }
        }

        [Fact]
        public void ASecondLogRequestWhileOneRunsIsRefusedUntilClosed()
        {
            using (var remote = new RemoteControl())
            using (var peer = new RemoteControl.TcpPeer())
            {
                InstallPb(remote, "PB 9");
                // Too big for the socket buffers, so the transfer waits for the peer, which never reads.
                var noise = new byte[8 * 1024 * 1024];
                // Random bytes do not compress, so the zip stays larger than the socket buffers.
                new Random(1).NextBytes(noise);
                File.WriteAllBytes(remote.Data.File("PB 9/logs/big.bin"), noise);
                remote.Startup.PbUtil.SavePandorasBoxVersion("PB 9");
                WaitPastRequestThrottle();

                remote.Send("PbLogRequest", "127.0.0.1", peer.Port, "x");
                Assert.True(peer.Accepted.Wait(20000));
                // Within two seconds a request is dropped; after that it is refused while the first runs.
                remote.Send("PbLogRequest", "127.0.0.2", peer.Port, "x");
                WaitPastRequestThrottle();
                // Past the throttle, a log request is refused with "Connection exists" while the
                // first transfer still runs.
                remote.Send("WdLogRequest", "127.0.0.1", peer.Port, "x");
                Assert.Equal("(PbRemoting,127.0.0.1,GatherLogCloseConnection,127.0.0.1,Connection exists,1)", remote.Receive(r => r.Contains("GatherLogCloseConnection")));

                // Closing the gather connection ends the first transfer, so the next request gets
                // a connection again.
                remote.Send("CloseGatherLogConnection", "127.0.0.1");
                using (var next = new RemoteControl.TcpPeer())
                {
                    WaitPastRequestThrottle();
                    remote.Send("PbLogRequest", "127.0.0.1", next.Port, "x");
                    Assert.True(next.Accepted.Wait(20000));
                }
            }
        }

        [Fact]
        public void HealthPacketsBecomeTheLatestItemPerSender()
        {
            using (var remote = new RemoteControl())
            using (var sender = new UdpClient())
            {
                // Writes the ASCII header at offset 0, then the byte list from offset 16 with fps
                // high byte first, cut so that the packet is length bytes long.
                byte[] Packet(byte last, short fps, string header = "PB_EN_HEALTH", int length = 31)
                {
                    var bytes = new byte[length];
                    Encoding.ASCII.GetBytes(header).CopyTo(bytes, 0);
                    new byte[] { last, 0, 0, 127, (byte)(fps >> 8), (byte)fps, 0, 0, 0x10, 0, 0, 0, 0x20, 0, 1 }.Take(length - 16).ToArray().CopyTo(bytes, 16);
                    return bytes;
                }
                // Health packets are sent to loopback on UDP port 8992.
                void Send(byte[] packet) => sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 8992));
                PbHealthItem Item(string ip) => remote.Startup.HealthItems.TryGetValue(IPAddress.Parse(ip), out var item) ? item : null;

                Send(Packet(1, 60));
                InstallationTests.WaitFor(() => Item("127.0.0.1") != null);
                var first = Item("127.0.0.1");
                // Every packet comes from loopback, yet items land under different addresses, so
                // the key is read from the packet body. The fields come out as shown here.
                Assert.Equal(("127.0.0.1", 60, 4096, 8192, false), (first.IP, first.FPS, first.SystemMemory, first.GpuMemory, first.IsWindowed));

                Send(Packet(1, 25));
                // A wrong header and a packet two bytes short are dropped. The packet for the
                // fourth address is sent last, so its arrival shows the earlier ones were handled.
                Send(Packet(2, 60, "XX_EN_HEALTH"));
                Send(Packet(3, 60, length: 29));
                Send(Packet(4, 60));
                InstallationTests.WaitFor(() => Item("127.0.0.4") != null);
                // The later packet for the first address replaced its item, so the latest FPS is
                // 25.
                Assert.Equal(25, Item("127.0.0.1").FPS);
                Assert.Null(Item("127.0.0.2"));
                Assert.Null(Item("127.0.0.3"));
            }
        }

        [Fact]
        public void TcpCommandsAreParsedAndInstallerChunksJoinTheLastCommand()
        {
            // Binding to port 0 and stopping the listener yields a free port for the connection to
            // listen on.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var connection = new PbRemotingTcpConnection(new IPEndPoint(IPAddress.Loopback, port));
            var messages = new System.Collections.Concurrent.BlockingCollection<Sellaza.Net.Protocol.PbRemoting.PbRemotingMessage>();
            using (connection.PbRemoteMessageObservable.Subscribe(m => messages.Add(m)))
            using (var client = new TcpClient())
            {
                // Connect starts listening, so the client connects only after it.
                connection.Connect();
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                void Write(string text) => stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);

                // A complete message splits on commas into address, command and arguments.
                Write("(PbRemoting,127.0.0.1,ReceivePBInstaller,setup.exe,2)");
                Assert.True(messages.TryTake(out var command, 5000));
                Assert.Equal((IPAddress.Loopback, "ReceivePBInstaller"), (command.IPAddress, command.Command));
                Assert.Equal(new[] { "setup.exe", "2" }, command.Arguments);

                // Bytes that are not a parenthesised message count as an installer chunk and are
                // appended to the last command's arguments.
                Write("CHUNK-1");
                Assert.True(messages.TryTake(out var chunk, 5000));
                Assert.Equal(new[] { "setup.exe", "2", "CHUNK-1" }, chunk.Arguments);

                // With no address field, the first item after PbRemoting is the command and
                // IPAddress is null.
                Write("(PbRemoting,StatusRequest,a)");
                Assert.True(messages.TryTake(out var broadcast, 5000));
                Assert.Equal((null, "StatusRequest", "a"), (broadcast.IPAddress, broadcast.Command, broadcast.Arguments.Single()));
                connection.Disconnect();
            }
        }
    }
}
