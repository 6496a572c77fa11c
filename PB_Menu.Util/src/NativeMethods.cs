/*
 * Declares the Win32 structures and imports for setting the clock and time zone, exiting Windows,
 * bringing a window forward and synthesizing key presses, plus a helper that enables a named
 * privilege on the current process token. The structs use sequential layout so they match the
 * native SYSTEMTIME, DYNAMIC_TIME_ZONE_INFORMATION and TOKEN_PRIVILEGES memory layouts field for
 * field. Callers enable the privilege first, then call the import and turn a false return into
 * Win32Exception, which reads the last error kept by SetLastError = true.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PB_Menu.Util
{
    /// <summary>
    /// The Windows API calls behind shutdown, time, time zone and window messages.
    /// </summary>
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct SystemTime
        {
            /// <summary>
            /// Eight 16-bit fields, 16 bytes in all, in fixed SYSTEMTIME order; DateTimeUtil relies
            /// on this size when it reads two of them back to back from TZI data.
            /// </summary>
            public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DynamicTimeZoneInformation
        {
            public int Bias;
            /// <summary>
            /// ByValTStr marshals an inline buffer of 32 UTF-16 characters, as CharSet.Unicode
            /// selects, instead of a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string StandardName;
            public SystemTime StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DaylightName;
            public SystemTime DaylightDate;
            public int DaylightBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string TimeZoneKeyName;
            /// <summary>
            /// Marshaled as one byte to match the native BOOLEAN rather than the 4-byte default for
            /// bool.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)] public bool DynamicDaylightTimeDisabled;
        }

        /// <summary>
        /// Pack = 4 puts Luid at offset 4 right after Count, as in the native struct with one
        /// LUID_AND_ATTRIBUTES entry; default packing would pad the long to offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        internal const uint EwxShutdown = 0x1, EwxReboot = 0x2, EwxForce = 0x4, EwxPowerOff = 0x8;
        internal const uint KeyEventFKeyUp = 0x2;
        internal const byte VkControl = 0x11;
        private const int SePrivilegeEnabled = 0x2, TokenAdjustPrivileges = 0x20, TokenQuery = 0x8;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetLocalTime(ref SystemTime time);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetDynamicTimeZoneInformation(ref DynamicTimeZoneInformation information);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool ExitWindowsEx(uint flags, uint reason);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        internal static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extraInfo);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges state, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Enables a privilege such as SeShutdownPrivilege on this process's token.
        /// </summary>
        internal static void EnablePrivilege(string name)
        {
            if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out var token))
                throw new Win32Exception();
            try
            {
                var state = new TokenPrivileges { Count = 1, Attributes = SePrivilegeEnabled };
                // AdjustTokenPrivileges runs only once the LUID lookup has succeeded; zero length
                // and null pointers ask for no previous state back.
                if (!LookupPrivilegeValue(null, name, out state.Luid)
                    || !AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception();
            }
            finally
            {
                // Runs on success and on throw, so the token handle is released even when enabling
                // fails.
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Plain field copy with no conversion: the DateTime's own components are used whatever its
        /// Kind, and DayOfWeek numbers Sunday as 0, as SYSTEMTIME does.
        /// </summary>
        internal static SystemTime ToSystemTime(DateTime time) => new SystemTime
        {
            Year = (ushort)time.Year, Month = (ushort)time.Month, DayOfWeek = (ushort)time.DayOfWeek, Day = (ushort)time.Day,
            Hour = (ushort)time.Hour, Minute = (ushort)time.Minute, Second = (ushort)time.Second, Milliseconds = (ushort)time.Millisecond
        };
    }
}
