using System;
using System.ComponentModel;
using System.Diagnostics;
using Sellaza.Log;

namespace PB_Menu.Util
{
    /// <summary>
    /// Restarts the menu, shuts down or restarts the machine (Windows only).
    /// </summary>
    public static class Shutdown
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(Shutdown));
        // SHTDN_REASON_MAJOR_OTHER | SHTDN_REASON_FLAG_PLANNED
        private const uint PlannedReason = 0x80000000;

        /// <summary>
        /// Starts a new instance of the menu from assemblyPath and ends this one.
        /// </summary>
        public static void ResetMenu(string assemblyPath)
        {
            Log.Info("Reset menu: " + assemblyPath);
            Process.Start(assemblyPath);
            Environment.Exit(0);
        }

        public static void Shut()
        {
            Exit(NativeMethods.EwxShutdown | NativeMethods.EwxPowerOff | NativeMethods.EwxForce);
        }

        public static void Restart()
        {
            Exit(NativeMethods.EwxReboot | NativeMethods.EwxForce);
        }

        private static void Exit(uint flags)
        {
            NativeMethods.EnablePrivilege("SeShutdownPrivilege");
            if (!NativeMethods.ExitWindowsEx(flags, PlannedReason)) throw new Win32Exception();
        }
    }

    /// <summary>
    /// Key presses sent to the Pandoras Box window (Windows only).
    /// </summary>
    public static class SendMessageToWindow
    {
        /// <summary>
        /// Brings the window with that title to the front and sends it Ctrl+F.
        /// </summary>
        public static void PbToFullScreenWithCtrlF(string windowTitle)
        {
            var window = NativeMethods.FindWindow(null, windowTitle);
            if (window == IntPtr.Zero) return;
            NativeMethods.SetForegroundWindow(window);
            ToggleFullScreen();
        }

        /// <summary>
        /// Sends Ctrl+F, which toggles full screen, to the foreground window.
        /// </summary>
        public static void ToggleFullScreen()
        {
            const byte keyF = 0x46;
            NativeMethods.keybd_event(NativeMethods.VkControl, 0, 0, UIntPtr.Zero);
            NativeMethods.keybd_event(keyF, 0, 0, UIntPtr.Zero);
            NativeMethods.keybd_event(keyF, 0, NativeMethods.KeyEventFKeyUp, UIntPtr.Zero);
            NativeMethods.keybd_event(NativeMethods.VkControl, 0, NativeMethods.KeyEventFKeyUp, UIntPtr.Zero);
        }
    }
}
