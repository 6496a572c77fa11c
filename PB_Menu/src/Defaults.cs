/*
 * Class-name constants for finding taskbar windows, plus the slot numbers used as cache keys for
 * the five custom applications.
 */
namespace PB_Menu
{
    internal static class Defaults
    {
        // Find Windows Taskbar handles.
        internal const string TaskbarClassName     = "Shell_TrayWnd";
        internal const string TaskbarClassSubName  = "Shell_SecondaryTrayWnd";
        internal const string StartButtonClassName = "Button";
        /// <summary>
        /// Holds several class names in one string, separated by spaces.
        /// </summary>
        internal const string Start10ClassNameList = "Shell_TrayWnd Shell_SecondaryTrayWnd Windows.UI.Core.CoreWindow";

        internal enum CustomApp
        {
            App1 = 0,
            App2 = 1,
            App3 = 2,
            App4 = 3,
            App5 = 4
        }
    }
}
