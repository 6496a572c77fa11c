/*
 * Tests for the installation helpers PandorasBoxUtil, WidgetDesignerUtil and MystiqueUtil, and for
 * RunApplicationService. They work on temporary folders: a root holding installations built by
 * FakeInstall, and a data folder where the helpers write their .lnk shortcuts. A helper scans a
 * root into its installation dictionary keyed by version. A Save call then stores the chosen
 * version in the config provider and rewrites the shortcuts, and starting an application follows
 * the stored selection. FakeInstall.Shortcut reads a link back as a dictionary of its properties.
 * WaitFor is the polling helper that the remote control tests use as well.
 */
using System.IO;
using System.Linq;
using PB_Menu.Util;
using PB_Menu.Util.Models;
using Sellaza.Core.Models;
using Xunit;

namespace PBMenu.Tests
{
    public class InstallationTests
    {
        /// <summary>
        /// Shortcuts sit directly in the data folder, named by the fixed link names each helper
        /// writes, such as PandorasBoxWithDomain.
        /// </summary>
        private static string Link(TempDir data, string name) => Path.Combine(data.Path, name + ".lnk");

        [Fact]
        public void PandorasBoxScanFindsOnlyFoldersWithTheExe()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // Only the first folder holds PandorasBox.exe. Its folder name becomes
                // VersionName, and the exe path is kept in full.
                root.File("Pandoras Box 8.1.0/PandorasBox.exe");
                root.File("Readme/notes.txt");
                var util = new PandorasBoxUtil(ConfigProviderTests.Fresh(), new ShortcutLinkService(), data.Path);

                util.ReadPandorasBoxInfoFromPath(root.Path);

                var info = Assert.Single(util.PbInstallationInfo.Values);
                Assert.Equal("Pandoras Box 8.1.0", info.VersionName);
                Assert.Equal(Path.Combine(root.Path, "Pandoras Box 8.1.0", "PandorasBox.exe"), info.ExePath);
            }
        }

        [Fact]
        public void PandorasBoxSettingsWriteTheShortcutsAndTheStore()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // PB 9 has the client exe and the dome tool under data/tools. PB 7 has neither,
                // and the second save below shows which links change with that.
                var withClient = Path.GetDirectoryName(root.File("PB 9/PandorasBox.exe"));
                root.File("PB 9/PandorasBoxClient.exe");
                root.File("PB 9/data/tools/PandorasBoxFulldomeConverter.exe");
                var plain = Path.GetDirectoryName(root.File("PB 7/PandorasBox.exe"));
                var config = ConfigProviderTests.Fresh();
                var util = new PandorasBoxUtil(config, new ShortcutLinkService(), data.Path);
                util.ReadPandorasBoxInfoFromPath(root.Path);

                // The domain, master flag, auto-start, delay and running check are stored in the
                // order the next assertion reads them. The domain also goes into the WithDomain
                // shortcuts as "-domain:3".
                Assert.True(util.SavePandorasBoxSettings("PB 9", 3, false, true, 15, true));
                Assert.Equal(Path.Combine(withClient, "PandorasBox.exe"), config.PbSystemPath);
                Assert.Equal((3, false, true, 15, true), (config.PbSystemDomain, config.PbSystemModeIsMaster,
                    config.PbAutoStartEnabled, config.PbAutoStartDelay, config.PbRunningCheckProcess));
                Assert.Equal("-domain:3", FakeInstall.Shortcut(Link(data, "PandorasBoxWithDomain"))["Arguments"]);
                Assert.Equal(Path.Combine(withClient, "PandorasBoxClient.exe"), FakeInstall.Shortcut(Link(data, "PandorasBoxClientWithDomain"))["TargetPath"]);
                Assert.True(File.Exists(Link(data, "PandorasBoxFulldomeConverter")));
                // The dome link written follows which dome tool the installation has: PB 9 has
                // PandorasBoxFulldomeConverter, so no DomeMaster link is made.
                Assert.False(File.Exists(Link(data, "PandorasBoxDomeMaster")));

                // A version without client exe and with the old dome tool drops the client links.
                Assert.True(util.SavePandorasBoxSettings("PB 7", 1, true));
                // The link's working directory is the installation folder.
                Assert.Equal(plain, FakeInstall.Shortcut(Link(data, "PandorasBox"))["WorkingDirectory"]);
                Assert.False(File.Exists(Link(data, "PandorasBoxClient")));
                Assert.True(File.Exists(Link(data, "PandorasBoxDomeMaster")));
                Assert.False(File.Exists(Link(data, "PandorasBoxFulldomeConverter")));

                // An unknown version name is refused, and the stored path and domain keep the
                // values saved for PB 7.
                Assert.False(util.SavePandorasBoxSettings("PB 1", 2, false));
                Assert.Equal(Path.Combine(plain, "PandorasBox.exe"), config.PbSystemPath);
                Assert.Equal(1, config.PbSystemDomain);
            }
        }

        [Fact]
        public void SelectedInstallationsStartThroughTheirShortcuts()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // Ran deletes this marker, starts an application and waits for the marker to
                // appear again. The assertions then compare its text with the started exe and
                // arguments.
                var marker = Path.Combine(data.Path, "ran.txt");
                var wd = FakeInstall.ScriptInstalls(root.Path, marker);
                var client = Path.Combine(root.Path, "PB 9", "PandorasBoxClient");
                // The client exe is given a sleeping copy named PandorasBoxClient to stay as. A
                // process of that name then keeps running, which IsPbClientRunning and the second
                // start below depend on.
                FakeInstall.Script(client + ".exe", marker, stayAs: FakeInstall.CopyOfSleep(client));
                var config = ConfigProviderTests.Fresh();
                var pbUtil = new PandorasBoxUtil(config, new ShortcutLinkService(), data.Path);
                var wdUtil = new WidgetDesignerUtil(config, new ShortcutLinkService(), data.Path);
                var run = new RunApplicationService(pbUtil, wdUtil);
                pbUtil.ReadPandorasBoxInfoFromPath(root.Path);
                // Each start must report "Success" before the marker is awaited, so a failed start
                // shows its message instead of a timeout.
                string Ran(System.Func<string> start)
                {
                    File.Delete(marker);
                    Assert.Equal("Success", start());
                    WaitFor(() => File.Exists(marker));
                    return File.ReadAllText(marker).Trim();
                }

                // With the master flag false, a start runs the client exe.
                pbUtil.SavePandorasBoxSettings("PB 9", 3, false);
                Assert.Equal(Path.Combine(root.Path, "PB 9", "PandorasBoxClient.exe"), Ran(run.RunPandorasBox));
                WaitFor(pbUtil.IsPbClientRunning);
                var started = System.Diagnostics.Process.GetProcesses().Single(p => p.ProcessName == "PandorasBoxClient").Id;
                // The fourth field of /proc/<pid>/stat is the parent process id, so shortcut holds
                // the id of the client's parent process.
                var shortcut = File.ReadAllText($"/proc/{started}/stat").Split(' ')[3];
                // While a client runs, a second start is not made, and the service answers with
                // this message instead.
                Assert.Equal("Pandoras Box Client already running.", run.RunPandorasBox());
                pbUtil.KillPandorasBox();
                // Waits until that parent process is gone after KillPandorasBox, so the client run
                // is over before the next application is started.
                WaitFor(() => !Directory.Exists("/proc/" + shortcut));
                wdUtil.SaveWidgetDesignerSettings(wd, 2, true, 5, true, false, "/shows/my show.wdp");
                // Mode 2 with the viewer on starts with "STARTWDF --viewer" and the project path,
                // and the started program sees that path as one argument.
                Assert.Equal(wd.ExePath + " STARTWDF --viewer /shows/my show.wdp", Ran(run.RunWidgetDesigner));
                pbUtil.SavePandorasBoxSettings("PB 9", 3, true);
                Assert.Equal(Path.Combine(root.Path, "PB 9", "PandorasBox.exe"), Ran(run.RunPandorasBox));

                // Selecting the "None" version empties the stored path, so a start fails with a
                // file-not-found message.
                wdUtil.SaveWidgetDesignerSettings(new WidgetInfo("None", "", "", WdVersion.None));
                Assert.Contains("Cannot find the specified file", run.RunWidgetDesigner());
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds, then checks once more, so a condition that never
        /// holds fails with "timed out" instead of returning quietly.
        /// </summary>
        internal static void WaitFor(System.Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000) System.Threading.Thread.Sleep(20);
            Assert.True(condition(), "timed out");
        }

        [Fact]
        public void WidgetDesignerScanChecksTheProductName()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // Both exes share the file name and differ only in the product name written into
                // them. The scan keeps only the one whose product name matches.
                FakeInstall.Exe(Path.Combine(root.Path, "WD 6", "PB_Widget_Designer.exe"), "Pandoras Box Widget Designer", true);
                FakeInstall.Exe(Path.Combine(root.Path, "Other", "PB_Widget_Designer.exe"), "Something Else");
                var util = new WidgetDesignerUtil(ConfigProviderTests.Fresh(), new ShortcutLinkService(), data.Path);

                util.ReadWidgetDesignerInfoFromPath(root.Path);

                var info = Assert.Single(util.WdInstallationInfo.Values);
                Assert.Equal("WD 6", info.VersionName);
                Assert.Equal(WdVersion.V6, info.Version);
            }
        }

        [Fact]
        public void WidgetDesignerShortcutArgumentsFollowVersionModeViewerAndProject()
        {
            using (var data = new TempDir())
            {
                var config = ConfigProviderTests.Fresh();
                var util = new WidgetDesignerUtil(config, new ShortcutLinkService(), data.Path);
                string Arguments() => FakeInstall.Shortcut(Link(data, "WidgetDesigner"))["Arguments"];
                // WidgetInfo takes a version name, the install folder, the exe path and the
                // WdVersion.
                var v6 = new WidgetInfo("WD 6", "/opt/wd6", "/opt/wd6/PB_Widget_Designer.exe", WdVersion.V6);
                var v4 = new WidgetInfo("WD 4", "/opt/wd4", "/opt/wd4/PB_Widget_Designer.exe", WdVersion.V4);

                util.SaveWidgetDesignerSettings(v6, 2, true, 5, true, true, "/shows/my show.wdp");
                // Version 6, mode 2 and viewer on give "STARTWDF --viewer" followed by the project
                // path in quotes. The config stores every argument as passed.
                Assert.Equal("STARTWDF --viewer \"/shows/my show.wdp\"", Arguments());
                Assert.Equal(("/opt/wd6/PB_Widget_Designer.exe", 2, true, 5, true, true, "/shows/my show.wdp"),
                    (config.WdPath, config.WdMode, config.WdAutoStartEnabled, config.WdAutoStartDelay,
                        config.IsWdViewerModeEnabled, config.WdEnsureSingleInstance, config.WdProjectPath));
                // The help shortcut points to a help file under the install folder.
                Assert.Equal("/opt/wd6/Wd\\Data\\Help\\Pandoras Box Help.chm", FakeInstall.Shortcut(Link(data, "WidgetDesignerHelp"))["TargetPath"]);

                // For version 4, mode 7 gives "STARTWDP" with no project, and mode 4 gives
                // "STARTWDU" followed by the quoted project.
                util.SaveWidgetDesignerSettings(v4, 7);
                Assert.Equal("STARTWDP", Arguments());
                util.SaveWidgetDesignerSettings(v4, 4, false, 10, false, false, "/p.wdp");
                Assert.Equal("STARTWDU \"/p.wdp\"", Arguments());

                // A new version keeps the stored mode, viewer and project.
                util.SaveWidgetDesignerSettings(v4, 2, false, 10, true);
                // SaveWidgetDesignerVersion changes only the exe. Mode 2 and viewer on carry over
                // from the previous save, and since that save stored no project, no path follows.
                util.SaveWidgetDesignerVersion(v6);
                Assert.Equal("STARTWDF --viewer", Arguments());
                Assert.Equal(v6.ExePath, config.WdPath);

                // Selecting "None" removes both shortcuts and empties WdPath.
                util.SaveWidgetDesignerSettings(new WidgetInfo("None", "", "", WdVersion.None));
                Assert.False(File.Exists(Link(data, "WidgetDesigner")));
                Assert.False(File.Exists(Link(data, "WidgetDesignerHelp")));
                Assert.Equal("", config.WdPath);
            }
        }

        [Fact]
        public void UninstallOfAnUnknownWidgetDesignerVersionIsRefused()
        {
            using (var data = new TempDir())
            {
                var util = new WidgetDesignerUtil(ConfigProviderTests.Fresh(), new ShortcutLinkService(), data.Path);
                // A version name that is not among the scanned installations is refused.
                Assert.False(util.UninstallWd(new[] { "Widget Designer 0.0.1" }));
            }
        }

        [Fact]
        public void UninstallWidgetDesignerRunsItsUninstallerAndDropsTheSelection()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // Under Mono the program-files root is empty, so the install roots are relative.
                var previous = Directory.GetCurrentDirectory();
                // The current directory is process-wide, so it is restored in the finally block
                // whatever the test does.
                Directory.SetCurrentDirectory(root.Path);
                try
                {
                    var folder = Path.GetFullPath(Path.Combine("Zenrolio", "WD 6.1.2"));
                    FakeInstall.Exe(Path.Combine(folder, "PB_Widget_Designer.exe"), "PB_Widget_Designer");
                    var marker = Path.Combine(root.Path, "uninstalled.txt");
                    FakeInstall.Script(Path.Combine(folder, "Uninstall.exe"), marker);
                    var config = ConfigProviderTests.Fresh();
                    var util = new WidgetDesignerUtil(config, new ShortcutLinkService(), data.Path);
                    // No Read call comes first: the installation under the relative root is
                    // already in WdInstallationInfo right after construction.
                    util.SaveWidgetDesignerSettings(util.WdInstallationInfo.Values.Single());

                    Assert.True(util.UninstallWd(new[] { "WD 6.1.2" }));
                    // The uninstaller is run with /S.
                    Assert.EndsWith("Uninstall.exe /S", File.ReadAllText(marker).Trim());
                    // Uninstalling the selected version also clears the stored path and removes
                    // its shortcut.
                    Assert.Equal("", config.WdPath);
                    Assert.False(File.Exists(Link(data, "WidgetDesigner")));
                }
                finally
                {
                    Directory.SetCurrentDirectory(previous);
                }
            }
        }

        [Fact]
        public void MystiqueScanSelectAndNone()
        {
            using (var root = new TempDir())
            using (var data = new TempDir())
            {
                // The returned exe path is expected both as the shortcut target and as the stored
                // MystiquePath. The second exe carries another product name and is not listed.
                var exe = FakeInstall.Exe(Path.Combine(root.Path, "Mystique 2", "Mystique.exe"), "Mystique");
                FakeInstall.Exe(Path.Combine(root.Path, "Fake", "Mystique.exe"), "Other");
                var config = ConfigProviderTests.Fresh();
                var util = new MystiqueUtil(config, new ShortcutLinkService(), data.Path);

                util.ReadMystiqueInfoFromPath(root.Path);
                var info = Assert.Single(util.MystiqueInstallationInfo.Values);
                util.SaveMystiqueSettings(info, true, 4);

                Assert.Equal(exe, FakeInstall.Shortcut(Link(data, "Mystique"))["TargetPath"]);
                Assert.Equal((exe, true, 4), (config.MystiquePath, config.MystiqueAutoStartEnabled, config.MystiqueAutoStartDelay));

                // Selecting "None" removes the shortcut and empties the stored path.
                util.SaveMystiqueSettings(new MystiqueInfo("None", "", ""));
                Assert.False(File.Exists(Link(data, "Mystique")));
                Assert.Equal("", config.MystiquePath);
            }
        }
    }
}
