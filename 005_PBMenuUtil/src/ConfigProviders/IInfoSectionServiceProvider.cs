using Sellaza.Core.Models;
using DynamicData;

namespace PB_Menu.Util.ConfigProviders
{
    public interface IInfoSectionServiceProvider
    {
        IObservableCache<DriveSizeInfo, int> InfoSectionDrives { get; }
        IObservableCache<NetworkInfo, int> InfoSectionAdapters { get; }
        void SaveInfoSectionAdapter(int index, string adapterName);
        void SaveInfoSectionDiskDrives(int index, string driveName);
    }
}
