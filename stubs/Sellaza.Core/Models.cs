// Stand-in for the maker's Sellaza.Core.Models: the properties PB Menu reads and writes.
using System.Net;

namespace Sellaza.Core.Models
{
    public class NetworkInfo
    {
        public int Index { get; set; }
        public string AdapterName { get; set; }
        public bool IsConnected { get; set; }
        public IPAddress IpAddress { get; set; }
        public IPAddress SubnetMask { get; set; }
        public IPAddress GatewayAddress { get; set; }
        public string MacAddress { get; set; }
        /// <summary>Bits per second.</summary>
        public long Speed { get; set; }
    }

    public class DriveSizeInfo
    {
        public int Index { get; set; }
        public string DisplayName { get; set; }
        public bool IsReady { get; set; }
        public long TotalSize { get; set; }
        public long FreeSpace { get; set; }
    }

    public class OutputInfo
    {
    }

    /// <summary>
    /// The selected Pandoras Box version and domain, as the status reply reports them.
    /// </summary>
    public class ModeInfo
    {
        public string Version { get; set; }
        public int Domain { get; set; }
    }

    public enum WdVersion
    {
        None,
        NotInstalled,
        V4,
        V6
    }
}
