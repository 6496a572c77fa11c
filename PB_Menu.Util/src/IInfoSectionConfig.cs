/*
 * Holds network adapter and disk drive names, each set keyed by an int.
 */
using System.Collections.Generic;

namespace PB_Menu.Util
{
    public interface IInfoSectionConfig
    {
        Dictionary<int, string> NetworkAdapters { get; set; }
        Dictionary<int, string> DiskDrives { get; set; }
    }
}
