/*
 * Gets and sets the taskbar search setting, which is held as an int.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface ITaskbarSearchConfigProvider
    {
        int TaskbarSearch { get; set; }
    }
}
