/*
 * Builds reply messages that describe this machine and hands them to a send callback supplied by
 * the caller. There are three kinds: device details, installed versions and a status summary, and
 * each is built once per network adapter that has an IP address. The constructor binds a live
 * adapter collection from the adapter cache, and the other machine facts come from injected
 * delegates that are called again on every reply. Each reply pairs a message with the local
 * adapter address it was built for, so the callback can send it from that interface. Dispose ends
 * the adapter binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Windows.Forms;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;
using Sellaza.Net.Util;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;

namespace PB_Menu.Util.PbRemote
{
    public class PbRemotingUtil : IDisposable
    {
        /// <summary>
        /// Holds the adapter-cache subscription; disposing it stops updates to _adapters.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly PandorasBoxUtil _pbUtil;
        private readonly WidgetDesignerUtil _wdUtil;
        private readonly PbRemoteMessageUtil _messageUtil = new PbRemoteMessageUtil();
        /// <summary>
        /// Filled by Bind in the constructor and kept in step with the adapter cache while the
        /// subscription lives; all three reply builders read it.
        /// </summary>
        private readonly ReadOnlyObservableCollection<NetworkInfo> _adapters;
        private readonly ReadOnlyObservableCollection<DriveSizeInfo> _diskDrives;
        /// <summary>
        /// These delegates are invoked each time a reply is built, so the values are current rather
        /// than captured at construction.
        /// </summary>
        private readonly Func<ModeInfo> _getPandorasBoxInfo;
        private readonly Func<string> _getWdVersion;
        private readonly Func<string> _getGpuName;
        private readonly Func<string> _getGraphicsCardDriverVersion;
        private readonly Func<string[]> _getOutputResolutions;
        private readonly Func<bool> _getMosaicMode;
        private readonly Func<bool> _getDpiScalingForced;
        private readonly Func<string> _getDiskInfo;
        private readonly Func<PbHealthItem> _getPbHealthInfo;
        /// <summary>
        /// Receives the finished batch of (message, local adapter address) pairs in a single call;
        /// this class does no network sending itself.
        /// </summary>
        private readonly Action<IEnumerable<(string message, IPAddress ipAddress)>> _sendReplyCallback;
        private readonly string _menuVersion;
        private readonly string _osVersion;
        private static readonly ILog Log = LogManager.GetLog(typeof(PbRemotingUtil));

        public PbRemotingUtil(
            PandorasBoxUtil pbUtil,
            WidgetDesignerUtil wdUtil,
            string menuVersion,
            string osVersion,
            IObservableCache<NetworkInfo, string> adapterCache,
            ReadOnlyObservableCollection<DriveSizeInfo> diskDrives,
            Func<ModeInfo> getPandorasBoxInfo,
            Func<string> getWdVersion,
            Func<string> getGpuName,
            Func<string> getGraphicsCardDriverVersion,
            Func<string[]> getOutputResolutions,
            Func<bool> getMosaicMode,
            Func<bool> getDpiScalingForced,
            Func<string> getDiskInfo,
            Func<PbHealthItem> getPbHealthInfo,
            Action<IEnumerable<(string message, IPAddress ipAddress)>> sendReplyCallback
        )
        {
            _pbUtil = pbUtil;
            _wdUtil = wdUtil;
            _diskDrives = diskDrives;
            _getPandorasBoxInfo = getPandorasBoxInfo;
            _getWdVersion = getWdVersion;
            _getGpuName = getGpuName;
            _getGraphicsCardDriverVersion = getGraphicsCardDriverVersion;
            _getOutputResolutions = getOutputResolutions;
            _getMosaicMode = getMosaicMode;
            _getDpiScalingForced = getDpiScalingForced;
            _getDiskInfo = getDiskInfo;
            _getPbHealthInfo = getPbHealthInfo;
            _sendReplyCallback = sendReplyCallback;
            _menuVersion = menuVersion;
            _osVersion = osVersion;

            // Bind fills _adapters from the cache's change stream, Subscribe activates it, and
            // DisposeWith ties its lifetime to _disposable.
            adapterCache.Connect()
                .Bind(out _adapters)
                .Subscribe()
                .DisposeWith(_disposable);
        }

        /// <summary>
        /// Each message names one adapter as its local address but lists all qualifying adapters,
        /// drives and resolutions; if no adapter has an address, the callback gets an empty batch.
        /// </summary>
        public void SendPbDeviceDetailsReplyMessage(IPAddress targetAddress)
        {
            // Memory and resolutions are read once and shared by all the per-adapter messages.
            var freeMemory = PerformanceInfo.GetPhysicalAvailableMemoryInMiB();
            var totalMemory = PerformanceInfo.GetTotalMemoryInMiB();
            var outputResolutions = _getOutputResolutions();

            // ToList takes a snapshot, so the loop and the message contents see the same adapters
            // even if the bound collection changes meanwhile.
            var networkInfos = _adapters
                .Where(a => a?.IpAddress != null)
                .ToList();

            var result = new List<(string message, IPAddress ipAddress)>();
            foreach (var networkInfo in networkInfos)
            {
                var localAddress = networkInfo.IpAddress;
                var message = new PbDeviceDetailsReplyMessage(localAddress, freeMemory, totalMemory,
                    networkInfos, _diskDrives, outputResolutions);
                Log.Trace($"Device Details reply message with ip address {localAddress}");
            
                // The IpAddressConverter lets IPAddress values inside the message serialize to
                // JSON.
                var settings = new JsonSerializerSettings();
                settings.Converters.Add(new IpAddressConverter());
                var json = JsonConvert.SerializeObject(message, settings);

                // The JSON is wrapped together with the target address, and the wrapped string is
                // what gets sent.
                var s = _messageUtil.GetPbDeviceDetailsReplyMessage(targetAddress, json);
                result.Add((s, networkInfo.IpAddress));
            }

            _sendReplyCallback(result);
        }
        
        /// <summary>
        /// Collects the version names of every installed Pandoras Box and Widget Designer once,
        /// then builds one message per addressed adapter, passing both the target and the local
        /// address.
        /// </summary>
        public void SendInstalledVersionReply(IPAddress targetAddress)
        {
            var pbVersions = _pbUtil.PbInstallationInfo.Values
                .Select(v => v.VersionName)
                .ToList();
                
            var wdVersions = _wdUtil.WdInstallationInfo.Values
                .Select(v => v.VersionName)
                .ToList();

            // Uses the same filter and snapshot as the other builders, so every reply kind goes
            // out on the same interfaces.
            var result = _adapters
                .Where(a => a?.IpAddress != null)
                .ToList()
                .Select(netInfo => new
                {
                    netInfo,
                    message = _messageUtil.GetPbInstalledVersionsReplyMessage(targetAddress, netInfo.IpAddress, pbVersions, wdVersions)
                })
                .Select(a => (a.message, a.netInfo.IpAddress))
                .ToList();

            _sendReplyCallback(result);
        }

        /// <summary>
        /// Takes no target address, and the messages are plain JSON; a failure while gathering
        /// status results in an empty batch rather than an exception.
        /// </summary>
        public void SendStatusReply() 
        {
            _sendReplyCallback(GeneratePbStatusMessage());
        }

        /// <summary>
        /// Gives the working area's share of the primary screen width as a percentage, truncated by
        /// integer division; a 1920-pixel screen with an 1880-pixel working area gives 97.
        /// </summary>
        private int GetWindowsScaling() 
        {
            return 100 * Screen.PrimaryScreen.WorkingArea.Width / Screen.PrimaryScreen.Bounds.Width;
        }

        /// <summary>
        /// Machine-wide facts are gathered once, while the IP, subnet, gateway, MAC and speed come
        /// from each adapter. Any exception is logged at Info level and replaced by an empty list,
        /// so the caller never receives a partial batch.
        /// </summary>
        private IEnumerable<(string message, IPAddress ipAddress)>  GeneratePbStatusMessage()
        {
            try
            {
                var pcName = Environment.MachineName;

                var gpuName = _getGpuName();
                var gpuDriverVersion = _getGraphicsCardDriverVersion();

                var info = _getPandorasBoxInfo();

                // A null or empty version becomes an empty string.
                var pandorasBoxVersion = string.IsNullOrEmpty(info.Version) ? string.Empty : info.Version;

                var domain = info.Domain;
                // The result is the text "running" or an empty string, not a boolean.
                var wdRunning = _wdUtil.IsWidgetDesignerRunning() ? "running" : string.Empty;
                var wdVersion = _getWdVersion();
                var widgetDesignerVersion = string.IsNullOrEmpty(wdVersion) ? string.Empty : wdVersion;

                var diskInfo = _getDiskInfo();

                var resolutions = _getOutputResolutions();

                // Fills exactly four resolution fields: a null array or a missing entry gives an
                // empty string, and entries past the fourth are dropped.
                var res1 = resolutions != null && resolutions.Length > 0 ? resolutions[0] : string.Empty;
                var res2 = resolutions != null && resolutions.Length > 1 ? resolutions[1] : string.Empty;
                var res3 = resolutions != null && resolutions.Length > 2 ? resolutions[2] : string.Empty;
                var res4 = resolutions != null && resolutions.Length > 3 ? resolutions[3] : string.Empty;

                var isInMosaicMode = _getMosaicMode();
                var isDpiScaleForced = _getDpiScalingForced();

                // The manager check comes first, so Manager wins if both processes run; if neither
                // runs, the status stays "Online".
                var pbMode = "";
                var pbStatus = "Online";
                if (_pbUtil.IsPbMasterRunning())
                {
                    pbMode = "Manager";
                }
                else if (_pbUtil.IsPbClientRunning())
                {
                    pbMode = "Client";
                }

                var healthInfo = _getPbHealthInfo();
                var isWindowed = healthInfo.IsWindowed;
                var fps = healthInfo.FPS;

                // Combines mode and window state, for example "Client Windowed" or "Manager in
                // FullScreen".
                if (!string.IsNullOrEmpty(pbMode))
                {
                    if (isWindowed)
                    {
                        pbStatus = $"{pbMode} Windowed";
                    }
                    else
                    {
                        pbStatus = $"{pbMode} in FullScreen";
                    }
                }

                var result = new List<(string message, IPAddress ipAddress)>();
                var networkInfos = _adapters
                    .Where(a => a?.IpAddress != null)
                    .ToList();
            
                foreach (var networkInfo in networkInfos)
                {
                    var ipAddress = networkInfo.IpAddress;
                    // ToString is applied only when a mask exists; otherwise the message carries
                    // null.
                    var subnet = networkInfo.SubnetMask?.ToString();
                    var gw = networkInfo.GatewayAddress;
                    var macAddress = networkInfo.MacAddress;
                    var networkSpeed = "";
                    // The labels treat the raw value as bits per second, divided by 1000 in
                    // integer steps: 2,500,000,000 becomes 2,500,000, then 2,500, then 2 GBit/s,
                    // dropping the fraction. Zero or negative leaves the text empty.
                    var speed = networkInfo.Speed;
                    if (speed > 0)
                    {
                        speed /= 1000;
                        if (speed < 1000)
                        {
                            networkSpeed = $"{speed} KBit/s";
                        }
                        else
                        {
                            speed /= 1000;
                            if (speed < 1000)
                            {
                                networkSpeed = $"{speed} MBit/s";
                            }
                            else
                            {
                                speed /= 1000;
                                networkSpeed = $"{speed} GBit/s";
                            }
                        }
                    }

                    var message = new PbStatusReplyMessage(
                        pcName,
                        ipAddress,
                        subnet,
                        gw,
                        macAddress,
                        networkSpeed,
                        gpuName,
                        pbStatus,
                        pandorasBoxVersion,
                        wdRunning,
                        widgetDesignerVersion,
                        diskInfo,
                        res1,
                        res2,
                        res3,
                        res4,
                        isInMosaicMode,
                        isDpiScaleForced,
                        fps.ToString(),
                        domain,
                        _osVersion,
                        _menuVersion,
                        gpuDriverVersion
                    );
                    // Time is set by the message itself.
                    Log.Trace($"Status reply message created on {message.Time} with ip address {ipAddress}");

                    var settings = new JsonSerializerSettings();
                    settings.Converters.Add(new IpAddressConverter());
                    var json = JsonConvert.SerializeObject(message, settings);

                    // Unlike device details, the raw JSON is added without wrapping.
                    result.Add((json, networkInfo.IpAddress));
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
            return new List<(string message, IPAddress ipAddress)>();
        }

        /// <summary>
        /// After this, _adapters no longer follows the cache.
        /// </summary>
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
