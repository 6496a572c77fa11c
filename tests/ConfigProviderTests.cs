/*
 * Tests for PbMenuConfigProvider. They write values through its setters and Save methods, then
 * read them back from the same instance or from a new provider built after
 * Settings.Default.Reload, which stands in for a restart. All tests share the one settings store.
 * Fresh resets it to defaults first, so each test starts from the same values, and the
 * installation tests reuse Fresh for that. The custom app tests pin down the five indexed slots
 * and the rule for clearing one: later slots shift up, unless the cleared slot is the last filled
 * one.
 */
using System.Linq;
using PB_Menu;
using PB_Menu.Properties;
using PB_Menu.Util;
using Xunit;

namespace PBMenu.Tests
{
    public class ConfigProviderTests
    {
        /// <summary>
        /// A provider over default settings, as after a first start.
        /// </summary>
        internal static PbMenuConfigProvider Fresh()
        {
            // Defaults are restored through a throwaway provider. The returned provider is
            // constructed only after that reset, so whatever it loads at construction comes from
            // the defaults rather than from an earlier test.
            new PbMenuConfigProvider().RestoreDefaultSettings();
            return new PbMenuConfigProvider();
        }

        /// <summary>
        /// Lists slot paths in Index order with null shown as "", so a cleared slot compares equal
        /// whether it stores null or an empty string.
        /// </summary>
        private static string[] Paths(PbMenuConfigProvider config) => config.CustomApps.Items.OrderBy(a => a.Index).Select(a => a.Path ?? "").ToArray();

        private static PbMenuConfigProvider Restarted()
        {
            // Reload drops the in-memory settings and rereads the stored ones. A value survives
            // this only if the provider saved it when it was set.
            Settings.Default.Reload();
            return new PbMenuConfigProvider();
        }

        [Fact]
        public void ValuesAreSavedAtOnceAndReadBackAfterARestart()
        {
            var config = Fresh();
            config.VncServerPort = 5901;
            config.LastTestPatternID = 4;
            config.EnableTaskbarUponStart = false;
            config.MenuAboveTestPattern = true;
            config.SaveCustomAppSettings(new CustomAppInfo(0) { Name = "Viewer", Path = "/apps/viewer", IconPath = "/apps/viewer.png", Delay = 8 });

            var restarted = Restarted();
            // The byte cast matches the type of LastTestPatternID, so the two tuples have the same
            // element types and compare equal.
            Assert.Equal((5901, (byte)4, false, true), (restarted.VncServerPort, restarted.LastTestPatternID, restarted.EnableTaskbarUponStart, restarted.MenuAboveTestPattern));
            var app = restarted.CustomApps.Lookup(0).Value;
            Assert.Equal(("Viewer", "/apps/viewer", "/apps/viewer.png", 8), (app.Name, app.Path, app.IconPath, app.Delay));
        }

        [Fact]
        public void ClearingASlotShiftsTheLaterOnesUp()
        {
            var config = Fresh();
            foreach (var i in Enumerable.Range(0, 5))
                config.SaveCustomAppSettings(new CustomAppInfo(i) { Name = "App" + i, Path = "/apps/" + i });

            // An empty path clears slot 1 while slots 2 to 4 are still filled. They move up to 1
            // to 3 and slot 4 becomes empty, and names move with their paths, so slot 1 now holds
            // App2.
            config.SaveCustomAppSettings(new CustomAppInfo(1) { Name = "cleared", Path = "" });

            Assert.Equal(new[] { "/apps/0", "/apps/2", "/apps/3", "/apps/4", "" }, Paths(config));
            Assert.Equal("App2", config.CustomApps.Lookup(1).Value.Name);
            // The restarted provider shows the same shifted order, so the shift was stored and not
            // only applied to the cached list.
            Assert.Equal(new[] { "/apps/0", "/apps/2", "/apps/3", "/apps/4", "" }, Paths(Restarted()));
        }

        [Fact]
        public void ClearingTheLastFilledSlotClearsItInPlace()
        {
            var config = Fresh();
            foreach (var i in Enumerable.Range(0, 3))
                config.SaveCustomAppSettings(new CustomAppInfo(i) { Name = "App" + i, Path = "/apps/" + i });

            // A null path counts as cleared too. Slot 2 is the last filled slot, so nothing shifts
            // and the slot keeps its other values, such as the name "cleared".
            config.SaveCustomAppSettings(new CustomAppInfo(2) { Name = "cleared", Path = null });

            Assert.Equal(new[] { "/apps/0", "/apps/1", "", "", "" }, Paths(config));
            Assert.Equal("cleared", config.CustomApps.Lookup(2).Value.Name);
        }

        [Fact]
        public void OutOfRangeIndexesStoreNothing()
        {
            var config = Fresh();
            // Custom apps have slots 0 to 4, adapters 0 to 2 and drives 0 to 3. Each index here is
            // one past the end or below zero, and every save must be ignored.
            config.SaveCustomAppSettings(new CustomAppInfo(5) { Name = "six", Path = "/apps/6" });
            config.SaveCustomAppName(-1, "none");
            config.SaveCustomAppDelay(5, 9);
            config.SaveInfoSectionAdapter(3, "eth9");
            config.SaveInfoSectionDiskDrives(4, "Z:\\");

            var restarted = Restarted();
            Assert.Equal(5, restarted.CustomApps.Count);
            // The default delay is 3 and the default paths are empty. Every slot still holding
            // them shows that no out-of-range save landed in a neighbouring slot.
            Assert.All(restarted.CustomApps.Items, a => Assert.True(string.IsNullOrEmpty(a.Path) && a.Delay == 3 && a.Name != "none"));
            Assert.Equal(new[] { 0, 1, 2 }, restarted.InfoSectionAdapters.Keys.OrderBy(k => k));
            Assert.All(restarted.InfoSectionAdapters.Items, a => Assert.Equal("", a.AdapterName));
            Assert.All(restarted.InfoSectionDrives.Items, d => Assert.Equal("", d.DisplayName));
        }

        [Fact]
        public void InfoSectionSlotsAreSavedAndCached()
        {
            var config = Fresh();
            config.SaveInfoSectionAdapter(2, "eth0");
            config.SaveInfoSectionDiskDrives(3, "D:\\");

            Assert.Equal("eth0", config.InfoSectionAdapters.Lookup(2).Value.AdapterName);
            Assert.Equal("D:\\", config.InfoSectionDrives.Lookup(3).Value.DisplayName);
            var restarted = Restarted();
            Assert.Equal("eth0", restarted.InfoSectionAdapters.Lookup(2).Value.AdapterName);
            // Drives have four slots, indexes 0 to 3, and the saved one is the last of them.
            Assert.Equal(4, restarted.InfoSectionDrives.Count);
            Assert.Equal("D:\\", restarted.InfoSectionDrives.Lookup(3).Value.DisplayName);
        }

        [Fact]
        public void GroupSavesStoreEachValueUnderItsName()
        {
            var config = Fresh();
            config.SavePandorasBoxInfo("/pb/PandorasBox.exe", 7, false);
            config.SaveWidgetDesignerInfo("/wd/PB_Widget_Designer.exe", 2, true, 12, true, true, "/show.wdp");
            config.SaveTestpatternInfo(true, false, true);

            var restarted = Restarted();
            // Each group save writes every one of its arguments under its own setting. The
            // restarted provider reads them back in the order they were passed.
            Assert.Equal(("/pb/PandorasBox.exe", 7, false), (restarted.PbSystemPath, restarted.PbSystemDomain, restarted.PbSystemModeIsMaster));
            Assert.Equal(("/wd/PB_Widget_Designer.exe", 2, true, 12, true, true, "/show.wdp"), (restarted.WdPath, restarted.WdMode,
                restarted.WdAutoStartEnabled, restarted.WdAutoStartDelay, restarted.IsWdViewerModeEnabled, restarted.WdEnsureSingleInstance, restarted.WdProjectPath));
            Assert.Equal((true, false, true), (restarted.ShowComputerName, restarted.ShowDisplayID, restarted.ShowIpAddress));
        }

        [Fact]
        public void PbAutoStartHasItsOwnKey()
        {
            var config = Fresh();
            // AllowFileExecution must stay false after PbAutoStartEnabled is set to true, so the
            // two properties cannot share a stored setting.
            config.AllowFileExecution = false;
            config.PbAutoStartEnabled = true;
            Assert.False(config.AllowFileExecution);
            Assert.True(Restarted().PbAutoStartEnabled);
        }

        [Fact]
        public void RestoreDefaultsPutsEveryValueBack()
        {
            var config = Fresh();
            config.ForceDpiScaling = true;
            config.SaveWidgetDesignerInfo("/wd.exe", 4, true, 1, true, true, "/p");
            // Restore is called on the instance that was changed. The restarted read shows the
            // defaults were stored as well: empty WdPath, mode 3 and delay 10.
            config.RestoreDefaultSettings();

            var restarted = Restarted();
            Assert.False(restarted.ForceDpiScaling);
            Assert.Equal(("", 3, 10), (restarted.WdPath, restarted.WdMode, restarted.WdAutoStartDelay));
        }
    }
}
