/*
 * Finds installed copies of a desktop application by scanning two Program Files roots, lets the
 * caller pick one by folder name, and points a fixed set of shortcut files in a data directory at
 * that pick. Scans fill a shared dictionary that the save methods search. Saving rebuilds all
 * shortcuts, then writes the chosen executable path, domain and master/client mode through the
 * config provider. The run methods later start the shortcuts by name, choosing master or client
 * from the stored mode, so the shortcut names written, deleted and launched must stay identical.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sellaza;
using Sellaza.Core;
using Sellaza.Log;
using PB_Menu.Util.ConfigProviders;
using PB_Menu.Util.Models;

namespace PB_Menu.Util
{
    public class PandorasBoxUtil : IDisposable
    {
        /// <summary>
        /// Shared logger for every instance; errors are logged and swallowed throughout rather than
        /// thrown to callers.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLog(typeof(PandorasBoxUtil));
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        /// <summary>
        /// Keyed by the full executable path, so the same installation found twice keeps a single
        /// entry. Callers see it directly, and every rescan clears and refills it.
        /// </summary>
        public readonly Dictionary<string, PandorasBoxInfo> PbInstallationInfo = new Dictionary<string, PandorasBoxInfo>();
        private readonly IPandorasBoxConfigProvider _configProvider;
        private readonly ShortcutLinkService _shortcutService;
        /// <summary>
        /// Folder that holds every .lnk file this class creates and deletes, and from which the run
        /// methods launch them.
        /// </summary>
        private readonly string _dataDirectoryPath;

        /// <summary>
        /// Evaluated on each access from the current special folder, so nothing about the roots is
        /// cached.
        /// </summary>
        public string Location32Bit => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "welnoza");
        public string Location64Bit => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Zenrolio");

        public PandorasBoxUtil(IPandorasBoxConfigProvider configProvider, ShortcutLinkService shortcutService, string dataDirectoryPath)
        {
            _configProvider = configProvider;
            _shortcutService = shortcutService;
            _dataDirectoryPath = dataDirectoryPath;
            // Scans at construction, so the dictionary is already filled before any save call
            // looks up a version name.
            ReadPbVersions();
        }

        /// <summary>
        /// Rescans on every call, then returns the dictionary's live value collection, so a later
        /// scan changes what an earlier caller is holding.
        /// </summary>
        public IEnumerable<PandorasBoxInfo> GetInstalledPbVersions()
        {
            ReadPbVersions();
            return PbInstallationInfo.Values;
        }

        /// <summary>
        /// Clearing first drops installations removed since the last scan; the 32-bit root is read
        /// before the 64-bit root.
        /// </summary>
        public void ReadPbVersions()
        {
            PbInstallationInfo.Clear();
            Read32BitVersions();
            Read64BitVersions();
        }

        private void Read64BitVersions()
        {
            ReadPandorasBoxInfoFromPath(Location64Bit);
        }

        private void Read32BitVersions()
        {
            ReadPandorasBoxInfoFromPath(Location32Bit);
        }

        /// <summary>
        /// Scans only the immediate subfolders of dirPath; a subfolder counts as an installation
        /// only if it directly holds the master executable, and its folder name becomes the version
        /// name.
        /// </summary>
        public void ReadPandorasBoxInfoFromPath(string dirPath)
        {
            string fullPath = "";

            // A path that cannot be resolved is only logged, and fullPath stays at its initial
            // value.
            try
            {
                fullPath = Path.GetFullPath(dirPath);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot read full directory path. Error " + ex.Message);
            }

            // A missing root is not an error: the method returns and leaves the dictionary as it
            // was.
            if (!Directory.Exists(fullPath))
            {
                return;
            }

            string[] directories = Directory.GetDirectories(fullPath);
            foreach (string folder in directories)
            {
                try
                {
                    string folderPath = Path.GetFullPath(folder);
                    string pbExePath = Path.Combine(folderPath, "PandorasBox.exe");

                    if (!File.Exists(pbExePath))
                    {
                        continue;
                    }

                    // Example: a subfolder named "v7" yields version name "v7", its folder path,
                    // and "<root>\v7\PandorasBox.exe" as the exe path.
                    PandorasBoxInfo info = new PandorasBoxInfo(Path.GetFileName(folderPath), folderPath, pbExePath);
                    // Indexer assignment rather than Add, so an existing key is overwritten
                    // instead of throwing.
                    PbInstallationInfo[pbExePath] = info;
                }
                catch (Exception ex)
                {
                    Log.Error("Can not create PB instance from path " + folder + ". Error: " + ex.Message);
                    // Only this folder is skipped; the scan goes on with the next one.
                    continue;
                }
            }
        }

        /// <summary>
        /// Matches the process name exactly and case-sensitively, and is true if any running
        /// process matches.
        /// </summary>
        public bool IsPbMasterRunning()
        {
            return Process.GetProcesses().Any(item => item.ProcessName.Equals("PandorasBox"));
        }

        public bool IsPbClientRunning()
        {
            return Process.GetProcesses().Any(item => item.ProcessName.Equals("PandorasBoxClient"));
        }

        /// <summary>
        /// Looks up the version by folder name, rebuilds the shortcuts for it, then stores path,
        /// domain, mode and the three auto-start settings. Returns false only for an empty name or
        /// a name not found in the last scan.
        /// </summary>
        public bool SavePandorasBoxSettings(string versionName, int domain, bool isMaster, bool autoStart = false, int delay = 10, bool checkProcess = false)
        {
            if (string.IsNullOrEmpty(versionName))
            {
                return false;
            }

            // "None" is a placeholder with empty paths, so links and config are written for an
            // empty executable path. Any other name takes the first installation whose folder name
            // matches exactly.
            PandorasBoxInfo info = versionName.Equals("None")
                ? new PandorasBoxInfo("None", "", "") 
                : PbInstallationInfo.Values.FirstOrDefault(x => x.VersionName.Equals(versionName));

            if (info == null)
            {
                Log.Info("Failed to set Pandoras Box version " + versionName + ". ");
                return false;
            }

            // The result of CreateLink is not checked, so the config below is written even if
            // shortcut creation failed.
            CreateLink(info, domain);
            _configProvider.SavePandorasBoxInfo(info.ExePath, domain, isMaster);

            _configProvider.PbAutoStartDelay = delay;
            _configProvider.PbAutoStartEnabled = autoStart;
            _configProvider.PbRunningCheckProcess = checkProcess;
            
            return true;
        }

        /// <summary>
        /// Like SavePandorasBoxSettings but changes only the version, reusing the domain and master
        /// mode already stored in the config provider; auto-start settings are left alone.
        /// </summary>
        public bool SavePandorasBoxVersion(string versionName)
        {
            if (string.IsNullOrEmpty(versionName))
            {
                return false;
            }

            PandorasBoxInfo info = versionName.Equals("None")
                ? new PandorasBoxInfo("None", "", "")
                : PbInstallationInfo.Values.FirstOrDefault(x => x.VersionName.Equals(versionName));

            if (info == null)
            {
                Log.Info("Failed to set Pandoras Box version " + versionName + ". ");
                return false;
            }

            CreateLink(info, _configProvider.PbSystemDomain);
            _configProvider.SavePandorasBoxInfo(info.ExePath, _configProvider.PbSystemDomain, _configProvider.PbSystemModeIsMaster);
            return true;
        }

        public string GetSelectedPbPath()
        {
            return _configProvider.PbSystemPath;
        }

        /// <summary>
        /// Absent files are skipped, and any failure is logged at info level and swallowed, so one
        /// undeletable link never stops the remaining deletions.
        /// </summary>
        private void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Resetting attributes lets a read-only shortcut be deleted, since File.Delete
                    // refuses read-only files.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// Removes every shortcut CreateLink and CreateToolsLink can produce. As DeleteFile
        /// swallows its own errors, the catch here only sees failures from building the paths, so
        /// this nearly always returns true.
        /// </summary>
        public bool DeleteLink()
        {
            try
            {
                var pbMasterPath = Path.Combine(_dataDirectoryPath, "PandorasBox.lnk");
                var pbMasterDomainPath = Path.Combine(_dataDirectoryPath, "PandorasBoxWithDomain.lnk");
                DeleteFile(pbMasterPath);
                DeleteFile(pbMasterDomainPath);
                var pbClientPath = Path.Combine(_dataDirectoryPath, "PandorasBoxClient.lnk");
                var pbClientDomainPath = Path.Combine(_dataDirectoryPath, "PandorasBoxClientWithDomain.lnk");
                DeleteFile(pbClientPath);
                DeleteFile(pbClientDomainPath);
                var helpLink = Path.Combine(_dataDirectoryPath, "PandorasBoxHelp.lnk");
                DeleteFile(helpLink);
                DeleteToolsLink();
                Log.Info("Successfully created Pandoras box Links");
            }
            catch (Exception ex)
            {
                Log.Error("Error on create link. Error " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the old links first so nothing from a previous selection survives, for example
        /// client links when the new installation has no client executable. The master links are
        /// always created; example: domain 3 gives the argument "-domain:3".
        /// </summary>
        public bool CreateLink(PandorasBoxInfo info, int domain)
        {
            try
            {
                DeleteLink();
                _shortcutService.CreateShortCut("PandorasBox", _dataDirectoryPath, info.ExePath, info.FolderPath, "");
                _shortcutService.CreateShortCut("PandorasBoxWithDomain", _dataDirectoryPath, info.ExePath, info.FolderPath, "-domain:" + domain);

                var clientExe = Path.Combine(info.FolderPath, "PandorasBoxClient.exe");
                // Client shortcuts are created only if the client executable exists next to the
                // master; without them the client run methods fail to start anything.
                if (File.Exists(clientExe))
                {
                    _shortcutService.CreateShortCut("PandorasBoxClient", _dataDirectoryPath, clientExe, info.FolderPath, "");
                    _shortcutService.CreateShortCut("PandorasBoxClientWithDomain", _dataDirectoryPath, clientExe, info.FolderPath, "-domain:" + domain);
                }

                // CreateToolsLink deletes the tool links a second time before creating them.
                CreateToolsLink(info.FolderPath);

                Log.Info("Successfully created Pandorax box Links");
            }
            catch (Exception ex)
            {
                Log.Error("Error on create link. Error " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes both dome tool link names, because CreateToolsLink creates only one of them and
        /// switching installations must not leave the other behind.
        /// </summary>
        public void DeleteToolsLink()
        {
            var warp = Path.Combine(_dataDirectoryPath, "PandorasBoxWarp.lnk");
            var matrix = Path.Combine(_dataDirectoryPath, "PandorasBoxMatrix.lnk");
            var fulldome = Path.Combine(_dataDirectoryPath, "PandorasBoxDomeMaster.lnk");
            var fulldomeConverter = Path.Combine(_dataDirectoryPath, "PandorasBoxFulldomeConverter.lnk");
            var imageConverter = Path.Combine(_dataDirectoryPath, "PandorasBoxImageConverter.lnk");
            var splitter = Path.Combine(_dataDirectoryPath, "PandorasBoxSplitter.lnk");
            var artnet = Path.Combine(_dataDirectoryPath, "PandorasBoxArtNetMonitor.lnk");
            DeleteFile(warp);
            DeleteFile(matrix);
            DeleteFile(fulldome);
            DeleteFile(fulldomeConverter);
            DeleteFile(imageConverter);
            DeleteFile(splitter);
            DeleteFile(artnet);
        }

        /// <summary>
        /// Tool links are created without checking that their target executables exist. Three of
        /// the tools are expected under "data\tools" with that folder as working directory; the
        /// rest sit in the installation root.
        /// </summary>
        public void CreateToolsLink(string path)
        {
            DeleteToolsLink();

            var warpExe = Path.Combine(path, "PB_Warp.exe");
            var matrixExe = Path.Combine(path, "PB Matrix Patcher.exe");
            _shortcutService.CreateShortCut("PandorasBoxWarp", _dataDirectoryPath, warpExe, path, "");
            _shortcutService.CreateShortCut("PandorasBoxMatrix", _dataDirectoryPath, matrixExe, path, "");

            // The chosen name serves as both link name and executable name. Example: if the check
            // is true, link "PandorasBoxFulldomeConverter" targets
            // "<path>\data\tools\PandorasBoxFulldomeConverter.exe"; otherwise the DomeMaster name
            // is used for both.
            var fullDome = _shortcutService.IsMasterTermRemoved(path) ? "PandorasBoxFulldomeConverter" : "PandorasBoxDomeMaster";
            _shortcutService.CreateShortCut(fullDome, _dataDirectoryPath, Path.Combine(path, @"data\tools\" + fullDome + ".exe"), Path.Combine(path, @"data\tools\"), "");
            _shortcutService.CreateShortCut("PandorasBoxImageConverter", _dataDirectoryPath, Path.Combine(path, @"data\tools\PandorasBoxImageConverter.exe"), Path.Combine(path, @"data\tools\"), "");
            _shortcutService.CreateShortCut("PandorasBoxSplitter", _dataDirectoryPath, Path.Combine(path, @"data\tools\PandorasBoxSplitter.exe"), Path.Combine(path, @"data\tools\"), "");
            var artNet = Path.Combine(path, "PB Art-Net Monitor.exe");
            _shortcutService.CreateShortCut("PandorasBoxArtNetMonitor", _dataDirectoryPath, artNet, path, "");
        }

        /// <summary>
        /// Returns "Success" after starting, an empty string when the stored mode is master, or the
        /// exception message if starting fails, so callers must tell the three results apart.
        /// </summary>
        public string RunPandorasBoxClient()
        {
            try
            {
                // client is only used in slave installations
                if (_configProvider.PbSystemModeIsMaster)
                {
                    return string.Empty;
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "PandorasBoxClient"),
                };

                // The runas verb is set only when this process already runs elevated.
                if (SystemInfo.IsRunningAsAdmin())
                {
                    processStartInfo.Verb = "runas";
                }

                Process proc = new Process
                {
                    StartInfo = processStartInfo
                };

                proc.Start();
                // Priority is set after Start, because a process must be running before its
                // priority class can be changed.
                proc.PriorityClass = ProcessPriorityClass.Normal;

                return "Success";
            }
            catch (Exception ex)
            {
                Log.Error("PandorasBox Client Not found! Error: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Matches the process name case-insensitively and kills only the first match found; a kill
        /// failure is logged at trace level and not rethrown.
        /// </summary>
        public void KillPandorasBoxMaster()
        {
            Process pbManager = Process.GetProcesses()
                .FirstOrDefault(x => x.ProcessName.Equals("PandorasBox", StringComparison.CurrentCultureIgnoreCase));

            if (pbManager == null)
            {
                return;
            }

            try
            {
                pbManager.Kill();
            }
            catch (Exception ex)
            {
                Log.Trace("Can! kill PandorasBoxManager. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Same rule as KillPandorasBoxMaster, applied to the client process.
        /// </summary>
        public void KillPandorasBoxClient()
        {
            Process pbClient = Process.GetProcesses()
                .FirstOrDefault(x => x.ProcessName.Equals("PandorasBoxClient", StringComparison.CurrentCultureIgnoreCase));

            if (pbClient == null)
            {
                return;
            }

            try
            {
                pbClient.Kill();
            }
            catch (Exception ex)
            {
                Log.Trace("Cannot kill PandorasBoxClient. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Either process already running blocks any start, whatever the stored mode. Otherwise the
        /// stored mode picks the domain shortcut: client when not master, master otherwise.
        /// </summary>
        public string RunPandorasBoxWithDomain()
        {
            // already running returns string
            if (IsPbClientRunning())
            {
                return "Pandoras Box Client already running.";
            }

            if (IsPbMasterRunning())
            {
                return "Pandoras Box Manager already running.";
            }

            if (!_configProvider.PbSystemModeIsMaster)
            {
                return RunPandorasBoxClientWithDomain();
            }

            return RunPandorasBoxMasterWithDomain();
        }

        /// <summary>
        /// Starts the client shortcut that carries the domain argument written by CreateLink;
        /// results and errors follow RunPandorasBoxClient.
        /// </summary>
        private string RunPandorasBoxClientWithDomain()
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "PandorasBoxClientWithDomain"),
                };

                if (SystemInfo.IsRunningAsAdmin())
                {
                    processStartInfo.Verb = "runas";
                }

                Process proc = new Process { StartInfo = processStartInfo };
                proc.Start();

                proc.PriorityClass = ProcessPriorityClass.Normal;

                return "Success";
            }
            catch (Exception ex)
            {
                Log.Error("PandorasBox Client Not found! Error: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Starts the master shortcut that carries the domain argument; returns "Success" or the
        /// exception message.
        /// </summary>
        private string RunPandorasBoxMasterWithDomain()
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "PandorasBoxWithDomain"),
                };

                if (SystemInfo.IsRunningAsAdmin())
                {
                    processStartInfo.Verb = "runas";
                }

                Process proc = new Process { StartInfo = processStartInfo };
                proc.Start();

                proc.PriorityClass = ProcessPriorityClass.Normal;

                return "Success";
            }
            catch (Exception ex)
            {
                Log.Error("PandorasBox not found! Error: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Same guards and dispatch as RunPandorasBoxWithDomain, but launches the plain shortcuts
        /// without a domain argument.
        /// </summary>
        public string RunPandorasBox()
        {
            // already running returns string
            if (IsPbClientRunning())
            {
                return "Pandoras Box Client already running.";
            }

            if (IsPbMasterRunning())
            {
                return "Pandoras Box Manager already running.";
            }

            if (!_configProvider.PbSystemModeIsMaster)
            {
                return RunPandorasBoxClient();
            }

            return RunPandorasBoxMaster();
        }

        /// <summary>
        /// Returns an empty string without starting anything when the stored mode is client,
        /// mirroring the guard in RunPandorasBoxClient.
        /// </summary>
        public string RunPandorasBoxMaster()
        {
            try
            {
                // master is only used in master installations
                if (!_configProvider.PbSystemModeIsMaster)
                {
                    return string.Empty;
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(_dataDirectoryPath, "PandorasBox"),
                };

                if (SystemInfo.IsRunningAsAdmin())
                {
                    processStartInfo.Verb = "runas";
                }

                Process proc = new Process { StartInfo = processStartInfo };
                proc.Start();

                proc.PriorityClass = ProcessPriorityClass.Normal;

                return "Success";
            }
            catch (Exception ex)
            {
                Log.Error("PandorasBox not found! Error: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// The master is killed before the client; each kill swallows its own errors, so the second
        /// always runs.
        /// </summary>
        public void KillPandorasBox()
        {
            KillPandorasBoxMaster();
            KillPandorasBoxClient();
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
