/*
 * Gets and sets the taskbar news setting, which is held as an int.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface ITaskbarNewsConfigProvider
    {
        int TaskbarNews { get; set; }
    }
}
