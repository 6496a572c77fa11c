/*
 * Declares widget designer settings, most of them read-only here, alongside a few settable options
 * for the project path, viewer mode and single instance.
 */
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

        /// <summary>
        /// Writes all seven values in one call, including those exposed here only as getters.
        /// </summary>
        void SaveWidgetDesignerInfo(string path, int mode, bool autoStart,
            int delay, bool isViewerMode, bool ensureSingleInstance, string projectPath);
    }
}
