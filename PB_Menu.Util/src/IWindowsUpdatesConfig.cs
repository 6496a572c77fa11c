/*
 * Gets and sets whether Windows updates are allowed, as a single flag.
 */
namespace PB_Menu.Util
{
    public interface IWindowsUpdatesConfig
    {
        bool AllowWindowsUpdates { get; set; }
    }
}
