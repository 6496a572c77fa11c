/*
 * Contract for reading and writing one taskbar-on-start switch.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface ITaskbarConfigProvider
    {
        bool EnableTaskbarUponStart { get; set; }
    }
}
