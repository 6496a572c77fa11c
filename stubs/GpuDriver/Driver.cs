// Stand-in for the GPU driver API that DisplayConfigurationService calls (a device, so nothing is
// read from hardware): the caller sets the GPUs, their displays, the arrangement and the driver
// version. Compiled into PB_Menu.Util, in the namespace its callers use. Edid does its data-format
// work for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PB_Menu.Util
{
    public static class Driver
    {
        public static Gpu[] PhysicalGpus { get; set; } = new Gpu[0];
        public static DisplayGroup[] Arrangement { get; set; } = new DisplayGroup[0];
        /// <summary>In hundredths, e.g. 47214 for 472.14.</summary>
        public static int DriverVersion { get; set; }

        public static Gpu[] GetPhysicalGpus() => PhysicalGpus;
        public static DisplayGroup[] GetArrangement() => Arrangement;
        public static Display[] GetAllDisplays() => PhysicalGpus.SelectMany(g => g.Displays).ToArray();
        public static DisplayMode[] GetDisplayModes(Display display) => display.Modes.ToArray();
        public static int GetDriverVersion() => DriverVersion;
    }

    public class Gpu
    {
        public string Name { get; set; } = "";
        public int BusId { get; set; }
        public List<Display> Displays { get; set; } = new List<Display>();

        public string GetName() => Name;
        public int GetBusId() => BusId;
        public IEnumerable<Display> GetDisplays() => Displays;
    }

    public class Display
    {
        /// <summary>The output number on its GPU.</summary>
        public int Id { get; set; }
        public int DisplayId { get; set; }
        public bool IsConnected { get; set; }
        public bool IsInUse { get; set; }
        public int Location { get; set; }
        /// <summary>The EDID in effect, maybe a forced one.</summary>
        public Edid Edid { get; set; }
        /// <summary>The EDID the monitor itself reports.</summary>
        public Edid EdidDirect { get; set; }
        /// <summary>1 forced, 0 not forced, negative when the query fails.</summary>
        public int ForcedEdid { get; set; } = -1;
        public List<DisplayMode> Modes { get; set; } = new List<DisplayMode>();

        public Edid GetEdid() => Edid;
        public Edid GetEdidDirect() => EdidDirect;
        public int GetLocation() => Location;
        public int IsForcedEdid() => ForcedEdid;
    }

    public class DisplayMode
    {
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>In thousandths of a hertz, e.g. 59940.</summary>
        public int RefreshRate1k { get; set; }
    }

    /// <summary>
    /// Displays that run together with one timing.
    /// </summary>
    public class DisplayGroup
    {
        public DisplayConfiguration[] Displays { get; set; } = new DisplayConfiguration[0];
        public int RefreshRate1K { get; set; }
    }

    public class DisplayConfiguration
    {
        public Display Display { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Raw EDID bytes. A custom ("coo") EDID carries "COO" in its serial-number bytes 12 to 14,
    /// with the block checksum fixed.
    /// </summary>
    public class Edid
    {
        private static readonly byte[] CooMark = { (byte)'C', (byte)'O', (byte)'O' };
        private readonly byte[] _bytes;

        public Edid(byte[] bytes)
        {
            _bytes = (byte[])bytes.Clone();
        }

        public byte[] Bytes => (byte[])_bytes.Clone();

        public bool IsCoo => _bytes.Length >= 15 && _bytes.Skip(12).Take(3).SequenceEqual(CooMark);

        public Edid MakeCoo()
        {
            var bytes = Bytes;
            if (bytes.Length < 15) return new Edid(bytes);
            Array.Copy(CooMark, 0, bytes, 12, CooMark.Length);
            if (bytes.Length >= 128)
            {
                bytes[127] = (byte)(256 - bytes.Take(127).Sum(b => b) % 256);
            }
            return new Edid(bytes);
        }

        public string ToHex() => string.Concat(_bytes.Select(b => b.ToString("X2")));

        /// <summary>
        /// Throws on an odd length or a character that is not a hex digit.
        /// </summary>
        public static Edid FromHex(string hex)
        {
            if (hex == null || hex.Length % 2 != 0) throw new FormatException("EDID hex has an odd length");
            return new Edid(Enumerable.Range(0, hex.Length / 2)
                .Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
        }

        public string ToXml() => new XElement("Edid", new XElement("Data", ToHex())).ToString();

        /// <summary>
        /// Null when the text is not an EDID document.
        /// </summary>
        public static Edid FromXml(string xml)
        {
            try
            {
                var data = XElement.Parse(xml).Element("Data");
                return data == null ? null : FromHex(data.Value.Trim());
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool Equals(object obj) => obj is Edid other && _bytes.SequenceEqual(other._bytes);

        public override int GetHashCode() => _bytes.Aggregate(17, (h, b) => h * 31 + b);
    }
}
