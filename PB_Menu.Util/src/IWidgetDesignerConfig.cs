/*
 * Holds the WD executable path, auto-start flag, auto-start delay and WD mode.
 */
namespace PB_Menu.Util
{
    public interface IWidgetDesignerConfig
    {
        string WDPath { get; set; }
        bool WDAutoStartEnabled { get; set; }
        int WDAutoStartDelay { get; set; }
        int WDMode { get; set; }
    }
}
