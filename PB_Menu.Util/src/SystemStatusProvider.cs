using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;

namespace PB_Menu.Util
{
    /// <summary>
    /// The live state of the machine's network adapters and drives, read by the info section and
    /// the remote control. UpdateSystemStatus reads them anew; the provider does so itself every
    /// RefreshPeriod until it is disposed.
    /// </summary>
    public class SystemStatusProvider : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(SystemStatusProvider));
        public static readonly TimeSpan RefreshPeriod = TimeSpan.FromSeconds(3);
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly SourceCache<NetworkInfo, string> _adapters = new SourceCache<NetworkInfo, string>(a => a.AdapterName);
        private readonly SourceCache<DriveSizeInfo, string> _drives = new SourceCache<DriveSizeInfo, string>(d => d.DisplayName);
        private readonly ReadOnlyObservableCollection<DriveSizeInfo> _diskDrives;

        public SystemStatusProvider()
        {
            NetworkAdapters = _adapters.AsObservableCache();
            Drives = _drives.AsObservableCache();
            _drives.Connect().Bind(out _diskDrives).Subscribe().DisposeWith(_disposable);
            // On the creating thread's context (the UI thread in the program), else the pool.
            Observable.Interval(RefreshPeriod).ObserveOn(new SynchronizationContextScheduler(SynchronizationContext.Current ?? new SynchronizationContext()))
                .Subscribe(_ => UpdateSystemStatus()).DisposeWith(_disposable);
        }

        /// <summary>
        /// Keyed by adapter name.
        /// </summary>
        public IObservableCache<NetworkInfo, string> NetworkAdapters { get; }

        /// <summary>
        /// Keyed by drive name, e.g. "C:\".
        /// </summary>
        public IObservableCache<DriveSizeInfo, string> Drives { get; }

        public ReadOnlyObservableCollection<DriveSizeInfo> DiskDrives => _diskDrives;

        public void UpdateSystemStatus()
        {
            try
            {
                var adapters = NetworkInterface.GetAllNetworkInterfaces().Select((adapter, index) =>
                {
                    var properties = adapter.GetIPProperties();
                    var ipv4 = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    return new NetworkInfo
                    {
                        Index = index,
                        AdapterName = adapter.Name,
                        // Mono reports the loopback adapter's state as unknown.
                        IsConnected = adapter.OperationalStatus == OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback,
                        IpAddress = ipv4?.Address,
                        SubnetMask = ipv4?.IPv4Mask,
                        GatewayAddress = properties.GatewayAddresses.Select(g => g.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork),
                        MacAddress = adapter.GetPhysicalAddress().ToString(),
                        Speed = adapter.Speed
                    };
                }).ToList();
                // Only changed entries are replaced, so readers of the bound lists are not
                // disturbed by each refresh.
                _adapters.EditDiff(adapters, (a, b) => (a.Index, a.IsConnected, a.IpAddress, a.SubnetMask, a.GatewayAddress, a.MacAddress, a.Speed)
                    .Equals((b.Index, b.IsConnected, b.IpAddress, b.SubnetMask, b.GatewayAddress, b.MacAddress, b.Speed)));
            }
            catch (Exception e)
            {
                Log.Error("Cannot read network adapters. Error: " + e.Message);
            }

            var drives = DriveInfo.GetDrives().Select((drive, index) =>
            {
                var info = new DriveSizeInfo { Index = index, DisplayName = drive.Name };
                try
                {
                    info.IsReady = drive.IsReady;
                    if (info.IsReady)
                    {
                        info.TotalSize = drive.TotalSize;
                        info.FreeSpace = drive.AvailableFreeSpace;
                    }
                }
                catch (IOException e)
                {
                    Log.Error($"Cannot read drive {drive.Name}. Error: {e.Message}");
                }
                return info;
            }).ToList();
            _drives.EditDiff(drives, (a, b) => (a.Index, a.IsReady, a.TotalSize, a.FreeSpace).Equals((b.Index, b.IsReady, b.TotalSize, b.FreeSpace)));
        }

        /// <summary>
        /// The first connected, non-loopback IPv4 address, or null.
        /// </summary>
        public IPAddress GetIpAddress()
        {
            return NetworkAdapters.Items.Where(a => a.IsConnected && a.IpAddress != null && !IPAddress.IsLoopback(a.IpAddress))
                .OrderBy(a => a.Index).Select(a => a.IpAddress).FirstOrDefault();
        }

        /// <summary>
        /// The ready drive with the most free space other than the system drive, else the
        /// system drive.
        /// </summary>
        public string GetContentDrivePath()
        {
            var systemDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar);
            var content = Drives.Items.Where(d => d.IsReady && !string.Equals(d.DisplayName, systemDrive, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.FreeSpace).FirstOrDefault();
            return content?.DisplayName ?? systemDrive;
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
