using PB_Menu.Util.ConfigProviders;

namespace PBMenu.Tests
{
    /// <summary>
    /// An in-memory settings store for the util tests.
    /// </summary>
    public class TestConfig : IPandorasBoxConfigProvider, IWidgetDesignerServiceProvider, IMystiqueConfigProvider
    {
        public string PbSystemPath { get; private set; }
        public int PbSystemDomain { get; private set; }
        public bool PbSystemModeIsMaster { get; private set; }
        public bool PbAutoStartEnabled { get; set; }
        public int PbAutoStartDelay { get; set; }
        public bool PbRunningCheckProcess { get; set; }
        public void SavePandorasBoxInfo(string path, int domain, bool isMaster) => (PbSystemPath, PbSystemDomain, PbSystemModeIsMaster) = (path, domain, isMaster);

        public string WdPath { get; private set; } = "";
        public string WdProjectPath { get; set; }
        public bool WdAutoStartEnabled { get; private set; }
        public int WdAutoStartDelay { get; private set; }
        public int WdMode { get; private set; }
        public bool IsWdViewerModeEnabled { get; set; }
        public bool WdEnsureSingleInstance { get; set; }
        public void SaveWidgetDesignerInfo(string path, int mode, bool autoStart, int delay, bool isViewerMode, bool ensureSingleInstance, string projectPath) =>
            (WdPath, WdMode, WdAutoStartEnabled, WdAutoStartDelay, IsWdViewerModeEnabled, WdEnsureSingleInstance, WdProjectPath) = (path, mode, autoStart, delay, isViewerMode, ensureSingleInstance, projectPath);

        public string MystiquePath { get; private set; }
        public string MystiqueInstallDirectoryPath => System.IO.Path.GetDirectoryName(MystiquePath);
        public bool MystiqueAutoStartEnabled { get; private set; }
        public int MystiqueAutoStartDelay { get; private set; }
        public void SaveMystiqueInfo(string path, bool autoStart, int delay) => (MystiquePath, MystiqueAutoStartEnabled, MystiqueAutoStartDelay) = (path, autoStart, delay);
    }
}
