/*
 * Finds installed copies of an executable under a folder in Program Files and records each one by
 * its exe path. It also manages a single shortcut to the chosen copy in the data directory, saves
 * the choice through the config provider, and starts or stops the process. The constructor runs a
 * scan at once. Every public action catches its own exceptions and reports the outcome through a
 * bool, a result string or the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PB_Menu.Util.ConfigProviders;
using PB_Menu.Util.Models;
using System.Linq;
using System.Collections.Generic;
using Sellaza.Core;
using Sellaza.Log;

namespace PB_Menu.Util
{
    public class MystiqueUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLog(typeof(MystiqueUtil));

        private readonly IMystiqueConfigProvider _configProvider;
        private readonly ShortcutLinkService _shortcutLinkService;
        private readonly string _dataDirectoryPath;


        public string Location => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "Zenrolio Digital Systems");

        /// <summary>
        /// Keyed by full exe path, so a rescan overwrites entries instead of duplicating them;
        /// entries are never removed.
        /// </summary>
        public Dictionary<string, MystiqueInfo> MystiqueInstallationInfo = new Dictionary<string, MystiqueInfo>();

        public MystiqueUtil(
            IMystiqueConfigProvider configProvider,
            ShortcutLinkService shortcutLinkService,
            string dataDirectoryPath)
        {
            _configProvider = configProvider;
            _shortcutLinkService = shortcutLinkService;
            _dataDirectoryPath = dataDirectoryPath;
            ReadMystiqueInfo();
        }

        public void ReadMystiqueInfo()
        {
            ReadMystiqueInfoFromPath(Location);
        }

        /// <summary>
        /// Only the immediate subfolders of dirPath are checked. Each must contain Mystique.exe
        /// whose ProductName matches "Mystique", ignoring case. If GetFullPath fails, path stays ""
        /// and the Directory.Exists check ends the scan.
        /// </summary>
        public void ReadMystiqueInfoFromPath(string dirPath)
        {
            string path = "";
            try
            {
                path = Path.GetFullPath(dirPath);
            }
            catch (Exception e)
            {
                Log.Error("Cannot read full directory path. Error " + e.Message);
            }

            if (!Directory.Exists(path))
            {
                return;
            }

            string[] directoryEntries = Directory.GetDirectories(path);
            foreach (var entry in directoryEntries)
            {
                try
                {
                    var folderPath = Path.GetFullPath(entry);
                    var exePath = Path.Combine(folderPath, "Mystique.exe");
                    if (!File.Exists(exePath))
                    {
                        continue;
                    }

                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                    if (!string.Equals("Mystique", fileVersionInfo.ProductName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var mystiqueInfo = new MystiqueInfo(Path.GetFileName(folderPath), folderPath, exePath);
                    MystiqueInstallationInfo[exePath] = mystiqueInfo;
                }
                catch (Exception ex)
                {
                    Log.Error("Can not create Mystique instance from path " + entry + ". Error: " + ex.Message);
                    // Only this folder is skipped; the scan goes on with the next one.
                    continue;
                }
            }
        }

        public void SaveMystiqueSettings(MystiqueInfo info, bool autoStart = false, int delay = 10)
        {
            // A VersionName of "None" means the shortcut should be removed; any other choice needs
            // an exe path.
            if (info == null || (string.IsNullOrEmpty(info.ExePath) && !info.VersionName.Equals("None")))
            {
                return;
            }

            try
            {
                // The settings are saved through the config provider only after the shortcut step
                // succeeds; when it fails, the user gets a message box and nothing is saved.
                bool successful = info.VersionName.Equals("None") ? DeleteLink() : CreateLink(info);
                if (!successful)
                {
                    MessageBox.Show("Cannot save the change.");
                    return;
                }

                _configProvider.SaveMystiqueInfo(info.ExePath, autoStart, delay);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot save Mystique Settings. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Any existing shortcut is deleted first, so at most one shortcut is kept.
        /// </summary>
        public bool CreateLink(MystiqueInfo info)
        {
            try
            {
                DeleteLink();
                _shortcutLinkService.CreateShortCut("Mystique", _dataDirectoryPath, info.ExePath, info.FolderPath, "");
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the shortcut is gone or was never there. The attributes are cleared
        /// first so that a read-only link can still be deleted.
        /// </summary>
        public bool DeleteLink()
        {
            try
            {
                var targetPath = Path.Combine(_dataDirectoryPath, "Mystique.lnk");
                if (File.Exists(targetPath))
                {
                    File.SetAttributes(targetPath, FileAttributes.Normal);

                    File.Delete(targetPath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the entry named "Mystique" in the data directory, the same name CreateLink passes
        /// to the shortcut service. When this process runs as admin, the runas verb is used.
        /// Returns "Success" or the exception message, so callers compare strings.
        /// </summary>
        public string RunMystique()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "Mystique")
                };
                
                if (SystemInfo.IsRunningAsAdmin())
                {
                    startInfo.Verb = "runas";
                }

                Process proc = new Process
                {
                    StartInfo = startInfo
                };

                proc.Start();

                proc.PriorityClass = ProcessPriorityClass.Normal;

                return "Success";
            }
            catch (Exception ex)
            {
                Log.Trace("Mystique is not found! Error: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Only the first process whose name matches, ignoring case, is killed. Returns "Success",
        /// "No Mystique Running" or the exception message.
        /// </summary>
        public string KillMystique()
        {
            Process runningMystiqueProcess = Process.GetProcesses().FirstOrDefault(x =>
                x.ProcessName.Equals("Mystique", StringComparison.CurrentCultureIgnoreCase));

            if (runningMystiqueProcess == null)
            {
                return "No Mystique Running";
            }

            try
            {
                runningMystiqueProcess.Kill();
                return "Success";
            }
            catch (Exception ex)
            {
                Log.Trace("Cannot kill Mystique. Error: " + ex.Message);
                return ex.Message;
            }
        }
    }
}
