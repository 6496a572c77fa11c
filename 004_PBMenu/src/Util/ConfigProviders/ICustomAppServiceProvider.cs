using DynamicData;

namespace PB_Menu.Util.ConfigProviders
{
    public interface ICustomAppServiceProvider
    {
        /// <summary>
        /// Keyed by slot index 0 to 4; entries are changed in place.
        /// </summary>
        IObservableCache<CustomAppInfo, int> CustomApps { get; } // CustomAppInfo().Index, CustomAppInfo
    }
}
