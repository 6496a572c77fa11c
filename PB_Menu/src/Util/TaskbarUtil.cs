/*
 * Shows or hides every taskbar window through user32: the primary taskbar found by class name,
 * each secondary taskbar found in turn, and a separate start button window when one exists.
 * Visibility is reported for the primary taskbar only.
 */
using System;
using System.Runtime.InteropServices;

namespace PB_Menu.Util
{
    /// <summary>
    /// Hides and shows the Windows taskbars (primary and secondary) and the start button.
    /// </summary>
    public class TaskbarUtil
    {
        private const int SwHide = 0;
        private const int SwShow = 5;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr window);

        /// <summary>
        /// FindWindow gives a zero handle when no such window exists, and IsWindowVisible then
        /// returns false, so a missing taskbar reads as hidden.
        /// </summary>
        public bool IsTaskBarVisible => IsWindowVisible(FindWindow(Defaults.TaskbarClassName, null));

        public void ShowTaskBar() => SetVisible(SwShow);

        public void HideTaskBar() => SetVisible(SwHide);

        private static void SetVisible(int command)
        {
            ShowWindow(FindWindow(Defaults.TaskbarClassName, null), command);
            // One secondary taskbar per further screen.
            var secondary = IntPtr.Zero;
            // Passing the last handle found as childAfter resumes the top-level search after it,
            // so each secondary taskbar is handled once and the loop stops at the first zero
            // handle.
            while ((secondary = FindWindowEx(IntPtr.Zero, secondary, Defaults.TaskbarClassSubName, null)) != IntPtr.Zero)
            {
                ShowWindow(secondary, command);
            }
            // The Windows 7 start button is a window of its own.
            var startButton = FindWindowEx(IntPtr.Zero, IntPtr.Zero, Defaults.StartButtonClassName, "Start");
            if (startButton != IntPtr.Zero) ShowWindow(startButton, command);
        }
    }
}
