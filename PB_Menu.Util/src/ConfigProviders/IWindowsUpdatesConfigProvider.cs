/*
 * Contract for reading and writing one Windows-updates permission flag.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IWindowsUpdatesConfigProvider
    {
        bool AllowWindowsUpdates { get; set; }
    }
}
