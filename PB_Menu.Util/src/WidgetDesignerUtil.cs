/*
 * Finds installed Widget Designer copies, points a shortcut in the data directory at the chosen
 * one, and starts, stops or uninstalls it. ReadWidgetVersions rebuilds WdInstallationInfo by
 * scanning the subfolders of two program-files locations for PB_Widget_Designer.exe with an
 * accepted product name. GetVersion labels each install V4 or V6, and that label picks the launch
 * arguments. The save methods write the WidgetDesigner and WidgetDesignerHelp shortcuts through
 * ShortcutLinkService and store settings through the config provider only if that step worked.
 * RunWidgetDesigner launches the WidgetDesigner entry in the data directory rather than the
 * executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;
using PB_Menu.Util.ConfigProviders;
using PB_Menu.Util.Models;
namespace PB_Menu.Util
{
    public class WidgetDesignerUtil
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PandorasBoxUtil));
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly IWidgetDesignerServiceProvider _configProvider;
        private readonly ShortcutLinkService _service;
        private readonly string _dataDirectoryPath;
        public string Location32Bit => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "welnoza");
        public string Location64Bit => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Zenrolio");
        /// <summary>
        /// Keyed by full executable path; cleared and refilled on every ReadWidgetVersions call,
        /// including the one in the constructor.
        /// </summary>
        public Dictionary<string, WidgetInfo> WdInstallationInfo = new Dictionary<string, WidgetInfo>();
        /// <summary>
        /// Indexed by the mode number after GetModeString clamps it to 2–4, so only the last three
        /// entries of each array are ever returned.
        /// </summary>
        private readonly string[] _v4Modes = { "", "ViewerMode", "STARTWDS", "STARTWDP", "STARTWDU" };
        private readonly string[] _v6Modes = { "", "STARTWDV", "STARTWDF", "STARTWD", "STARTWDU" };
        public WidgetDesignerUtil(IWidgetDesignerServiceProvider configProvider, ShortcutLinkService service, string dataDirectoryPath)
        {
            _configProvider = configProvider;
            _service = service;
            _dataDirectoryPath = dataDirectoryPath;
            ReadWidgetVersions();
        }
        /// <summary>
        /// Rescans the disk on every call, so the result reflects installs added or removed since
        /// construction.
        /// </summary>
        public IEnumerable<WidgetInfo> GetInstalledWidgetVersions()
        {
            ReadWidgetVersions();
            return WdInstallationInfo.Values;
        }
        public void ReadWidgetVersions()
        {
            WdInstallationInfo.Clear();
            Read32BitVersions();
            Read64BitVersions();
        }
        private void Read64BitVersions()
        {
            ReadWidgetDesignerInfoFromPath(Location64Bit);
        }
        private void Read32BitVersions()
        {
            ReadWidgetDesignerInfoFromPath(Location32Bit);
        }
        public void ReadWidgetDesignerInfoFromPath(string dirPath)
        {
            var fullDirPath = "";
            try
            {
                fullDirPath = Path.GetFullPath(dirPath);
            }
            catch (Exception e)
            {
                Log.Error($"Cannot read full directory path. Error {e.Message}");
            }
            // If the path could not be resolved, fullDirPath is still empty, this check fails and
            // nothing is added.
            if (!Directory.Exists(fullDirPath))
            {
                return;
            }
            // Each subfolder is checked on its own; an error in one is logged and the loop moves
            // on to the next.
            foreach(var subDir in Directory.GetDirectories(fullDirPath))
            {
                try
                {
                    var fullPathToSubDirectory = Path.GetFullPath(subDir);
                    var fullPathToExecutable = Path.Combine(fullPathToSubDirectory,
                        "PB_Widget_Designer.exe");
                    if (File.Exists(fullPathToExecutable))
                    {
                        var versionInfo = FileVersionInfo.GetVersionInfo(fullPathToExecutable);
                        // A folder counts only when its executable's product name is one of the
                        // two accepted names, compared ignoring case.
                        if (String.Equals(versionInfo.ProductName, "PB_Widget_Designer", StringComparison.OrdinalIgnoreCase) || String.Equals(versionInfo.ProductName, "Pandoras Box Widget Designer", StringComparison.OrdinalIgnoreCase))
                        {
                            var name = Path.GetFileName(fullPathToSubDirectory);
                            var version = GetVersion(fullPathToSubDirectory);
                            var widgetInfo = new WidgetInfo(name, fullPathToSubDirectory, fullPathToExecutable, version);
                            // Assigning by key means a rescan of the same folder replaces the
                            // entry instead of throwing.
                            WdInstallationInfo[fullPathToExecutable] = widgetInfo;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Can not create PB instance from path {subDir}. Error: {e.Message}");
                    continue;
                }
            }
        }
        /// <summary>
        /// Folder rules come first: anything under the x86 location is V4, and anything under the
        /// 64-bit location is V6. Since ReadWidgetVersions scans only those two locations, the
        /// later rules decide only for other paths passed to ReadWidgetDesignerInfoFromPath.
        /// </summary>
        private WdVersion GetVersion(string path)
        {
            if (path.Contains(Location32Bit))
            {
                return WdVersion.V4;
            }
            if (path.Contains(Location64Bit))
            {
                return WdVersion.V6;
            }
            // The lazy .+? leaves up to five trailing digits in the group. For example, a name
            // ending in 2612 yields 2612.
            var match = Regex.Match(path, ".+?([0-9]{3,5})$");
            if (match.Success)
            {
                // Numbers above 2500 mean V6: 2612 gives V6, 2400 gives V4.
                if (Convert.ToInt32(match.Groups[1].ToString()) > 2500)
                {
                    return WdVersion.V6;
                }
                return WdVersion.V4;
            }
            try
            {
                // With no trailing number, the executable's PE header decides: an AMD64 image is
                // V6, anything else is V4, and a load failure falls back to V6.
                var assembly = Assembly.LoadFile(Path.Combine(path, "PB_Widget_Designer.exe"));
                assembly.ManifestModule.GetPEKind(out var peKind, out var machine);
                if (machine == ImageFileMachine.AMD64)
                {
                    return WdVersion.V6;
                }
                return WdVersion.V4;
            }
            catch (Exception)
            {
                return WdVersion.V6;
            }
        }
        /// <summary>
        /// Out-of-range modes become 3: mode 7 on V6 yields "STARTWD", and mode 2 on V4 yields
        /// "STARTWDS". A version other than V4 or V6 gets an empty argument string.
        /// </summary>
        private string GetModeString(WdVersion version, int modes)
        {
            if (modes < 2 || modes > 4)
            {
                modes = 3;
            }
            switch (version)
            {
                case WdVersion.V4:
                    return _v4Modes[modes];
                case WdVersion.V6:
                    return _v6Modes[modes];
            }
            return "";
        }
        /// <summary>
        /// Removes both shortcuts, and missing files still count as success. Attributes are reset
        /// first so a read-only shortcut can be deleted. Any exception returns false.
        /// </summary>
        public bool DeleteLink()
        {
            try
            {
                var shortCutLocation = Path.Combine(_dataDirectoryPath, "WidgetDesigner.lnk");
                if (File.Exists(shortCutLocation))
                {
                    File.SetAttributes(shortCutLocation, FileAttributes.Normal);
                    File.Delete(shortCutLocation);
                }
                var helpShortcutLocation = Path.Combine(_dataDirectoryPath, "WidgetDesignerHelp.lnk");
                if (File.Exists(helpShortcutLocation))
                {
                    File.SetAttributes(helpShortcutLocation, FileAttributes.Normal);
                    File.Delete(helpShortcutLocation);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public bool CreateLink(WidgetInfo info, int modes, bool isViewerMode, string projectFilePath = "")
        {
            try
            {
                // Old shortcuts are removed before both are written again.
                DeleteLink();
                // Example: V6, mode 3, viewer mode and project C:\p.wd give the arguments STARTWD
                // --viewer "C:\p.wd". The path is quoted so spaces in it survive.
                var arguments = GetModeString(info.Version, modes);
                if (isViewerMode)
                {
                    if (string.IsNullOrEmpty(projectFilePath))
                    {
                        _service.CreateShortCut("WidgetDesigner", _dataDirectoryPath, info.ExePath, info.FolderPath, $"{arguments} --viewer");
                    }
                    else
                    {
                        _service.CreateShortCut("WidgetDesigner", _dataDirectoryPath, info.ExePath, info.FolderPath, $"{arguments} --viewer \"{projectFilePath}\"");
                    }
                }
                else if (string.IsNullOrEmpty(projectFilePath))
                {
                    _service.CreateShortCut("WidgetDesigner", _dataDirectoryPath, info.ExePath, info.FolderPath, arguments);
                }
                else
                {
                    _service.CreateShortCut("WidgetDesigner", _dataDirectoryPath, info.ExePath, info.FolderPath, $"{arguments} \"{projectFilePath}\"");
                }
                // The help shortcut points at the .chm file inside the install folder and takes no
                // arguments.
                _service.CreateShortCut("WidgetDesignerHelp", _dataDirectoryPath, Path.Combine(info.FolderPath, "Wd\\Data\\Help\\Pandoras Box Help.chm"), info.FolderPath, "");
            }
            catch (Exception)
            {
                // Any failure, including in the help shortcut, returns false even if the main
                // shortcut was already written.
                return false;
            }
            return true;
        }
        public string GetSelectedWdPath()
        {
            return _configProvider.WdPath;
        }
        public void SaveWidgetDesignerSettings(WidgetInfo widgetInfo, int mode = 3, bool autoStart = false,
            int delay = 10, bool isViewerMode = false, bool ensureSingleInstance = false, string projectPath = "")
        {
            // && binds tighter than ||, so this returns on null info, or on an empty ExePath
            // unless VersionName is "None". A "None" item deletes the shortcuts instead of
            // creating them.
            if (widgetInfo == null || string.IsNullOrEmpty(widgetInfo.ExePath) && !widgetInfo.VersionName.Equals("None"))
            {
                return;
            }
            try
            {
                var success = widgetInfo.VersionName.Equals("None") ? DeleteLink() : CreateLink(widgetInfo, mode, isViewerMode, projectPath);
                // Settings are stored only after the shortcut step succeeds; otherwise the user
                // gets a message and nothing is saved.
                if (!success)
                {
                    MessageBox.Show("Cannot save the change.");
                    return;
                }
                _configProvider.SaveWidgetDesignerInfo(widgetInfo.ExePath, mode, autoStart, delay, isViewerMode, ensureSingleInstance, projectPath);
            }
            catch (Exception e)
            {
                Log.Error($"Cannot save WD Settings. Error: {e.Message}");
            }
        }
        /// <summary>
        /// Same flow as SaveWidgetDesignerSettings, but every setting except the executable path is
        /// read back from the provider, so only the selected install changes.
        /// </summary>
        public void SaveWidgetDesignerVersion(WidgetInfo widgetInfo)
        {
            if (widgetInfo == null || string.IsNullOrEmpty(widgetInfo.ExePath) && !widgetInfo.VersionName.Equals("None"))
            {
                return;
            }
            try
            {
                var success = widgetInfo.VersionName.Equals("None") ? DeleteLink() : CreateLink(widgetInfo, _configProvider.WdMode, _configProvider.IsWdViewerModeEnabled, _configProvider.WdProjectPath);
                if (!success)
                {
                    MessageBox.Show("Cannot save the change.");
                    return;
                }
                _configProvider.SaveWidgetDesignerInfo(widgetInfo.ExePath, _configProvider.WdMode, _configProvider.WdAutoStartEnabled, _configProvider.WdAutoStartDelay,
                    _configProvider.IsWdViewerModeEnabled, _configProvider.WdEnsureSingleInstance, _configProvider.WdProjectPath);
            }
            catch (Exception e)
            {
                Log.Error($"Cannot save WD Settings. Error: {e.Message}");
            }
        }
        public bool IsWidgetDesignerRunning()
        {
            // Matches the exact, case-sensitive process name, unlike KillWidgetDesigner.
            return Process.GetProcesses().Any(item => item.ProcessName == "PB_Widget_Designer");
        }
        public string RunWidgetDesigner()
        {
            try
            {
                // Results are plain strings: "Success", this notice, or an exception message.
                if (_configProvider.WdEnsureSingleInstance && IsWidgetDesignerRunning())
                {
                    return "Widget Designer is already running (see settings to allow multiple instances)";
                }
                // Starts the WidgetDesigner entry that CreateLink writes in the data directory, so
                // the arguments saved in the shortcut apply.
                var startInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "WidgetDesigner")
                };
                // When this process runs elevated, the child is started with runas and its
                // priority is set to Normal once it is running.
                if (SystemInfo.IsRunningAsAdmin())
                {
                    startInfo.Verb = "runas";
                }
                var p = new Process
                {
                    StartInfo = startInfo
                };
                p.Start();
                if (SystemInfo.IsRunningAsAdmin())
                {
                    p.PriorityClass = ProcessPriorityClass.Normal;
                }
                return "Success";
            }
            catch (Exception e)
            {
                Log.Trace($"Widget Designer not found! Error: {e.Message}");
                return e.Message;
            }
        }
        public string KillWidgetDesigner()
        {
            // Only the first matching process is killed, even if several instances are running.
            var process = Process.GetProcesses().FirstOrDefault(x => x.ProcessName.Equals("PB_Widget_Designer", StringComparison.CurrentCultureIgnoreCase));
            if (process == null)
            {
                return "No WidgetDesigner Running";
            }
            try
            {
                process.Kill();
                return "Success";
            }
            catch (Exception e)
            {
                Log.Trace($"Cannot kill WidgetDesigner. Error: {e.Message}");
                return e.Message;
            }
        }
        public bool UninstallWd(string[] args)
        {
            var success = false;
            // args[0] must equal the VersionName of an install found by a fresh scan; otherwise
            // the method logs this and returns false.
            var widgetInfo = GetInstalledWidgetVersions().FirstOrDefault(x => x.VersionName.Equals(args[0]));
            if (widgetInfo == null)
            {
                Log.Error("Requested for deinstallation but does not live here (anymore): " + args[0]);
                return false;
            }
            var wdProcesses = Process.GetProcesses()
                .Where(prc => prc.ProcessName.Contains("PB_Widget_Designer"));
            // A version such as 6.2.1 in args[0] selects which running instances to stop by their
            // file version; if args[0] has no such version, none are stopped.
            var regexp = new Regex(@"\d\.\d\.\d");
            var match = regexp.Match(args[0]);
            if (match.Success)
            {
                foreach (var wdProcess in wdProcesses)
                {
                    // Only the instance of this version is stopped; one whose module can't be read
                    // (another bitness or user) is skipped.
                    try
                    {
                        var versionString = wdProcess.MainModule?.FileVersionInfo.FileVersion;
                        if (!string.IsNullOrEmpty(versionString))
                        {
                            if (versionString.Contains(match.Value))
                            {
                                wdProcess.Kill();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Trace($"Cannot stop WidgetDesigner. Error: {e.Message}");
                    }
                }
            }
            // If the selected install lives in this folder, the selection is reset to None, which
            // deletes the shortcuts and saves an empty path.
            if (GetSelectedWdPath().Contains(widgetInfo.FolderPath))
            {
                SaveWidgetDesignerVersion(new WidgetInfo("None", "", "", WdVersion.None));
            }
            // Runs the uninstaller elevated and silently with the /S argument.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(widgetInfo.FolderPath, "Uninstall.exe"),
                Verb = "runas",
                Arguments = "/S"
            });
            // Success needs the uninstaller to exit within 10 seconds with exit code 0; on a
            // timeout this returns false even though it may still be running.
            if (process.WaitForExit(10000))
            {
                success = process.ExitCode == 0;
            }
            return success;
        }
    }
}
