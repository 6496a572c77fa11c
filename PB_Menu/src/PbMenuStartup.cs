/*
 * Composition root of the menu: the constructor points the log at the data directory, builds the
 * settings, status, application, test pattern and display services, and wires them into the
 * remoting helper and the list of remote command handlers. Many dependencies are passed as
 * delegates, so installed versions, screen sizes and disk space are read when called, not at
 * construction. Nothing listens until Start runs the health listener and then remoting; Dispose
 * stops remoting first, then releases the rest. The health listener fills HealthItems, which
 * GetPbHealthInfo reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using PB_Menu.Util;
using PB_Menu.Util.PbRemote;
using PB_Menu.Util.PbRemote.RequestHandlers;
using Sellaza.Core.Models;
using Sellaza.Log;

namespace PB_Menu
{
    /// <summary>
    /// The start of PB Menu without its windows: creates the settings store, the utils, the status
    /// provider and the remote control with all its handlers and the health listener; Start starts
    /// them, Dispose stops them. Free of WPF types, so it also runs under Mono.
    /// </summary>
    public class PbMenuStartup : IDisposable
    {
        private const double GiB = 1024.0 * 1024 * 1024;
        private readonly PbRemotingUtil _remotingUtil;
        private readonly PbHealthUtil _healthUtil;

        /// <param name="dataDirectoryPath">Shortcuts, custom EDIDs and the log live here.</param>
        /// <param name="contentPath">Received installers and gathered logs; the content drive when null.</param>
        public PbMenuStartup(string dataDirectoryPath, string contentPath = null)
        {
            // Set before any other object is built, so everything created below logs to the file
            // under the data directory.
            LogManager.LogFilePath = Path.Combine(dataDirectoryPath, "logs", "PB_Menu.log");
            Config = new PbMenuConfigProvider();
            StatusProvider = new SystemStatusProvider();
            // Runs once before the adapter and drive lists are handed to the remoting helper
            // below.
            StatusProvider.UpdateSystemStatus();
            var shortcuts = new ShortcutLinkService();
            PbUtil = new PandorasBoxUtil(Config, shortcuts, dataDirectoryPath);
            WdUtil = new WidgetDesignerUtil(Config, shortcuts, dataDirectoryPath);
            MystiqueUtil = new MystiqueUtil(Config, shortcuts, dataDirectoryPath);
            RunApplicationService = new RunApplicationService(PbUtil, WdUtil);
            TestPatternService = new TestPatternService(Config, StatusProvider);
            DisplayConfiguration = new DisplayConfigurationService(dataDirectoryPath, AppDomain.CurrentDomain.BaseDirectory);

            _healthUtil = new PbHealthUtil(HealthItems);
            // The WD version delegate gives an empty string when WdPath is unset or unknown, with
            // null mapped to an empty key because Dictionary rejects null keys; the arrangement
            // delegate is true when any display group holds more than one display.
            _remotingUtil = new PbRemotingUtil(PbUtil, WdUtil, typeof(PbMenuStartup).Assembly.GetName().Version.ToString(), GetOsVersion(),
                StatusProvider.NetworkAdapters, StatusProvider.DiskDrives, GetPandorasBoxInfo,
                () => WdUtil.WdInstallationInfo.TryGetValue(Config.WdPath ?? "", out var wd) ? wd.VersionName : "",
                DisplayConfiguration.GetGpuName, DisplayConfiguration.GetDriverVersion,
                () => Screen.AllScreens.Select(s => $"{s.Bounds.Width}x{s.Bounds.Height}").ToArray(),
                () => Driver.GetArrangement().Any(g => g.Displays.Length > 1),
                () => Config.ForceDpiScaling, GetDiskInfo, GetPbHealthInfo, SendReplies);
            // The content path falls back to the status provider's content drive when none was
            // passed, and the last delegate accepts a command only when its target equals the
            // receiving address.
            RemotingService = new PbRemotingService(new List<IPbRemotingCommandHandler>
                {
                    new PbStatusRequestHandler(_remotingUtil),
                    new PbStartCloseHandler(PbUtil, WdUtil),
                    new PbInstallHandler(PbUtil, WdUtil, contentPath ?? StatusProvider.GetContentDrivePath(), SendReplies),
                    new PbMenuRequestHandler(typeof(PbMenuStartup).Assembly.Location, PbUtil, new VncServerUtil(), GetPbHealthInfo),
                    new PbSetTimeAllHandler(new DateTimeUtil()),
                    new PbOutputRequestHandler()
                },
                () => StatusProvider.NetworkAdapters.Items,
                (target, receiver) => target.Equals(receiver));
        }

        public PbMenuConfigProvider Config { get; }
        public SystemStatusProvider StatusProvider { get; }
        public PandorasBoxUtil PbUtil { get; }
        public WidgetDesignerUtil WdUtil { get; }
        public MystiqueUtil MystiqueUtil { get; }
        public RunApplicationService RunApplicationService { get; }
        public TestPatternService TestPatternService { get; }
        public DisplayConfigurationService DisplayConfiguration { get; }
        public PbRemotingService RemotingService { get; }

        /// <summary>
        /// The latest health report per sender, written by the health listener.
        /// </summary>
        public Dictionary<IPAddress, PbHealthItem> HealthItems { get; } = new Dictionary<IPAddress, PbHealthItem>();

        /// <summary>
        /// Health listener first, so reports are already being collected when remote requests that
        /// read them can arrive.
        /// </summary>
        public void Start()
        {
            _healthUtil.StartPbHealthService();
            RemotingService.StartPbRemotingService();
        }

        public void Dispose()
        {
            // Remoting stops first so no incoming command reaches a service that is already
            // disposed.
            RemotingService.StopPbRemotingService();
            _healthUtil.Dispose();
            _remotingUtil.Dispose();
            TestPatternService.Dispose();
            PbUtil.Dispose();
            StatusProvider.Dispose();
        }

        private void SendReplies(IEnumerable<(string message, IPAddress localAddress)> replies)
        {
            foreach (var (message, localAddress) in replies)
            {
                RemotingService.SendReply(message, localAddress);
            }
        }

        private ModeInfo GetPandorasBoxInfo() => new ModeInfo
        {
            Version = PbUtil.PbInstallationInfo.TryGetValue(Config.PbSystemPath ?? "", out var pb) ? pb.VersionName : "",
            Domain = Config.PbSystemDomain
        };

        /// <summary>
        /// The health report that Pandoras Box on this machine sent from one of its addresses.
        /// </summary>
        private PbHealthItem GetPbHealthInfo()
        {
            var addresses = StatusProvider.NetworkAdapters.Items.Select(a => a.IpAddress).Where(a => a != null);
            // Takes the first local address, in adapter order, that has a stored report; adapters
            // without an address are skipped since null cannot be a key, and with no match an
            // empty PbHealthItem is returned, never null.
            return addresses.Select(a => HealthItems.TryGetValue(a, out var item) ? item : null).FirstOrDefault(i => i != null)
                   ?? new PbHealthItem();
        }

        /// <summary>
        /// Only ready drives, sorted by Index, each as name plus free and total GiB with one
        /// decimal; 53687091200 free of 214748364800 bytes gives "50.0/200.0 GB" after the name,
        /// and entries are joined with "; ".
        /// </summary>
        private string GetDiskInfo() => string.Join("; ", StatusProvider.Drives.Items.Where(d => d.IsReady).OrderBy(d => d.Index)
            .Select(d => $"{d.DisplayName} {d.FreeSpace / GiB:0.0}/{d.TotalSize / GiB:0.0} GB"));

        private static string GetOsVersion()
        {
            try
            {
                // Any exception, not only absent WMI, falls back to the runtime's OS version
                // string.
                return SystemInfo.GetOperatingSystemInfo().Item2;
            }
            catch (Exception)
            {
                // WMI is not there under Mono.
                return Environment.OSVersion.VersionString;
            }
        }
    }
}
