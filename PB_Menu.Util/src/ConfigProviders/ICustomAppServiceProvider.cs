/*
 * Declares a contract that exposes custom application entries as a DynamicData observable cache
 * keyed by int, with methods that save either a whole entry or single fields.
 */
using DynamicData;

namespace PB_Menu.Util.ConfigProviders
{
    public interface ICustomAppServiceProvider
    {
        IObservableCache<CustomAppInfo, int> CustomApps { get; }

        void SaveCustomAppSettings(CustomAppInfo app);

        void SaveCustomAppName(int index, string name);

        void SaveCustomAppIconPath(int index, string path);

        void SaveCustomAppAutoStart(int index, bool isEnabled);

        void SaveCustomAppDelay(int index, int delay);
    }
}
