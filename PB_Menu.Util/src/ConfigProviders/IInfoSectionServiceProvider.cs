using Sellaza.Core.Models;
using DynamicData;

namespace PB_Menu.Util.ConfigProviders
{
    public interface IInfoSectionServiceProvider
    {
        // Removable drives table in Info Section
        IObservableCache<DriveSizeInfo, int> InfoSectionDrives { get; }
        // Networking table in Info Section
        IObservableCache<NetworkInfo, int> InfoSectionAdapters { get; }
        /// <summary>
        /// Only indexes 0 to 2 are stored; any other index changes nothing.
        /// </summary>
        void SaveInfoSectionAdapter(int index, string adapterName);
        /// <summary>
        /// Only indexes 0 to 3 are stored; others change nothing.
        /// </summary>
        void SaveInfoSectionDiskDrives(int index, string driveName);
    }
}
