namespace PB_Menu.Util.ConfigProviders
{
    public interface IWidgetDesignerServiceProvider
    {
        string WdPath { get; }
        string WdProjectPath { get; set; }
        bool WdAutoStartEnabled { get; }
        int WdAutoStartDelay { get; }
        int WdMode { get; }
        bool IsWdViewerModeEnabled { get; set; }
        bool WdEnsureSingleInstance { get; set; }

        void SaveWidgetDesignerInfo(string path, int mode, bool autoStart,
            int delay, bool isViewerMode, bool ensureSingleInstance, string projectPath);
    }
}
