using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sellaza.Log;

namespace PB_Menu.Util
{
    /// <summary>
    /// Starts what the main menu's buttons name.
    /// </summary>
    public class RunApplicationService
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(RunApplicationService));
        private const string ServerManagementToolName = "ServerManagementTool.exe";
        private const string HelpFileName = "Pandoras Box Help.chm";
        private readonly PandorasBoxUtil _pbUtil;
        private readonly WidgetDesignerUtil _wdUtil;

        public RunApplicationService(PandorasBoxUtil pbUtil, WidgetDesignerUtil wdUtil)
        {
            _pbUtil = pbUtil;
            _wdUtil = wdUtil;
        }

        /// <summary>
        /// "Success", an error message, or empty; see PandorasBoxUtil.RunPandorasBox.
        /// </summary>
        public string RunPandorasBox() => _pbUtil.RunPandorasBox();

        public string RunWidgetDesigner() => _wdUtil.RunWidgetDesigner();

        public void RunServerManagementTool(string folder) => Open(Path.Combine(folder, ServerManagementToolName), folder);

        public void OpenFileBrowser(string path) => Open(path, path);

        /// <summary>
        /// Opens the help of the selected Pandoras Box version, else the one shipped with the
        /// selected Widget Designer.
        /// </summary>
        public void ShowHelpFile(string pbPath, string wdPath)
        {
            var candidates = new[]
            {
                string.IsNullOrEmpty(pbPath) ? null : Path.Combine(Path.GetDirectoryName(pbPath), "Data", "Help", HelpFileName),
                string.IsNullOrEmpty(wdPath) ? null : Path.Combine(Path.GetDirectoryName(wdPath), "Wd", "Data", "Help", HelpFileName)
            };
            var help = candidates.FirstOrDefault(File.Exists);
            if (help == null)
            {
                Log.Info("No help file found for the selected versions");
                return;
            }
            Open(help, Path.GetDirectoryName(help));
        }

        public void RunCustomApplication(string path) => Open(path, Path.GetDirectoryName(path));

        /// <summary>
        /// Starts a program, or opens a file or folder with what the system associates with it.
        /// </summary>
        private static void Open(string path, string workingDirectory)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = workingDirectory ?? "" });
            }
            catch (Exception e)
            {
                Log.Error($"Cannot start {path}. Error: {e.Message}");
            }
        }
    }
}
