/*
 * Gets and sets the taskbar state flag that applies when the program starts.
 */
namespace PB_Menu.Util
{
    public interface ITaskbarConfig
    {
        bool TaskbarStateUponStart { get; set; }
    }
}
