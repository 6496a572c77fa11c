// Stand-in for the maker's Sellaza.Net.Util: the JSON reply bodies and the converter that writes
// an IPAddress as its text.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Sellaza.Core.Models;

namespace Sellaza.Net.Util
{
    public class IpAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : IPAddress.Parse((string)reader.Value);
        }
    }

    public class PbStatusReplyMessage
    {
        public PbStatusReplyMessage(string pcName, IPAddress ipAddress, string subnetMask, IPAddress gateway,
            string macAddress, string networkSpeed, string gpuName, string pbStatus, string pbVersion,
            string wdStatus, string wdVersion, string diskInfo, string resolution1, string resolution2,
            string resolution3, string resolution4, bool isMosaic, bool isDpiScaleForced, string fps, int domain,
            string osVersion, string menuVersion, string gpuDriverVersion)
        {
            PcName = pcName;
            IpAddress = ipAddress;
            SubnetMask = subnetMask;
            Gateway = gateway;
            MacAddress = macAddress;
            NetworkSpeed = networkSpeed;
            GpuName = gpuName;
            PbStatus = pbStatus;
            PbVersion = pbVersion;
            WdStatus = wdStatus;
            WdVersion = wdVersion;
            DiskInfo = diskInfo;
            Resolutions = new[] { resolution1, resolution2, resolution3, resolution4 };
            IsMosaic = isMosaic;
            IsDpiScaleForced = isDpiScaleForced;
            Fps = fps;
            Domain = domain;
            OsVersion = osVersion;
            MenuVersion = menuVersion;
            GpuDriverVersion = gpuDriverVersion;
            Time = DateTime.Now;
        }

        public string PcName { get; }
        public IPAddress IpAddress { get; }
        public string SubnetMask { get; }
        public IPAddress Gateway { get; }
        public string MacAddress { get; }
        public string NetworkSpeed { get; }
        public string GpuName { get; }
        public string PbStatus { get; }
        public string PbVersion { get; }
        public string WdStatus { get; }
        public string WdVersion { get; }
        public string DiskInfo { get; }
        public string[] Resolutions { get; }
        public bool IsMosaic { get; }
        public bool IsDpiScaleForced { get; }
        public string Fps { get; }
        public int Domain { get; }
        public string OsVersion { get; }
        public string MenuVersion { get; }
        public string GpuDriverVersion { get; }
        public DateTime Time { get; }
    }

    public class PbDeviceDetailsReplyMessage
    {
        public PbDeviceDetailsReplyMessage(IPAddress ipAddress, long freeMemory, long totalMemory,
            IEnumerable<NetworkInfo> networkInfos, IEnumerable<DriveSizeInfo> diskDrives, string[] outputResolutions)
        {
            IpAddress = ipAddress;
            FreeMemory = freeMemory;
            TotalMemory = totalMemory;
            NetworkInfos = networkInfos;
            DiskDrives = diskDrives;
            OutputResolutions = outputResolutions;
        }

        public IPAddress IpAddress { get; }
        public long FreeMemory { get; }
        public long TotalMemory { get; }
        public IEnumerable<NetworkInfo> NetworkInfos { get; }
        public IEnumerable<DriveSizeInfo> DiskDrives { get; }
        public string[] OutputResolutions { get; }
    }
}
