/*
 * Holds one parsed health report: the sender address as dotted text, frame rate, system and GPU
 * memory values, window state and the local time it was received. The parameterless constructor
 * leaves every property at its default.
 */
using System;

namespace PB_Menu.Util.PbRemote
{
    public class PbHealthItem
    {
        public int FPS { get; set; }
        public string IP { get; set; }
        public int SystemMemory { get; set; }
        public int GpuMemory { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsWindowed { get; set; }

        public PbHealthItem(){}

        public PbHealthItem(string ip, int fps, int systemMemory, int gpuMemory, bool isWindowed, DateTime timeStamp)
        {
            FPS = fps;
            IP = ip;
            SystemMemory = systemMemory;
            GpuMemory = gpuMemory;
            IsWindowed = isWindowed;
            TimeStamp = timeStamp;
        }
    }
}
