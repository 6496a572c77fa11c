// Stand-in for the maker's Sellaza.Net.Util: physical memory figures, from the Windows API where
// it is there and from /proc/meminfo elsewhere.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sellaza.Net.Util
{
    public static class PerformanceInfo
    {
        public static long GetPhysicalAvailableMemoryInMiB() => Read().available;

        public static long GetTotalMemoryInMiB() => Read().total;

        private static (long total, long available) Read()
        {
            if (File.Exists("/proc/meminfo"))
            {
                var lines = File.ReadAllLines("/proc/meminfo");
                long Field(string name) => long.Parse(lines.First(l => l.StartsWith(name + ":"))
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
                return (Field("MemTotal"), Field("MemAvailable"));
            }

            var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
            if (!GlobalMemoryStatusEx(ref status)) return (0, 0);
            return ((long)(status.TotalPhys / (1024 * 1024)), (long)(status.AvailPhys / (1024 * 1024)));
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhys;
            public ulong AvailPhys;
            public ulong TotalPageFile;
            public ulong AvailPageFile;
            public ulong TotalVirtual;
            public ulong AvailVirtual;
            public ulong AvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);
    }
}
