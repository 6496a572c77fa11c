/*
 * Sets the Windows local time and time zone through NativeMethods, enabling the needed token
 * privilege right before each native call and turning a false return into Win32Exception.
 * ApplyTimeZone builds the native zone record from the registry's binary TZI value plus the
 * TimeZoneInfo's names and id, then clears the .NET zone cache.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Sellaza.Log;

namespace PB_Menu.Util
{
    /// <summary>
    /// Sets the machine's local time and time zone (Windows only).
    /// </summary>
    public class DateTimeUtil
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(DateTimeUtil));

        public void ApplyTime(DateTime localTime)
        {
            // SetLocalTime needs this privilege enabled on the token, not merely granted, so it is
            // switched on immediately before the call.
            NativeMethods.EnablePrivilege("SeSystemtimePrivilege");
            var time = NativeMethods.ToSystemTime(localTime);
            if (!NativeMethods.SetLocalTime(ref time)) throw new Win32Exception();
            Log.Info($"Local time set to {localTime}");
        }

        /// <summary>
        /// The zone's rules come from its TZI value under the registry's Time Zones key.
        /// </summary>
        public void ApplyTimeZone(TimeZoneInfo timeZone)
        {
            byte[] tzi;
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\" + timeZone.Id))
            {
                // A missing key and a value that is not binary both end as ArgumentException
                // before any native call is made.
                tzi = key?.GetValue("TZI") as byte[] ?? throw new ArgumentException("Unknown time zone " + timeZone.Id);
            }

            var handle = GCHandle.Alloc(tzi, GCHandleType.Pinned);
            try
            {
                var address = handle.AddrOfPinnedObject();
                // TZI bytes as read here: the three biases at offsets 0, 4 and 8, then two 16-byte
                // SYSTEMTIMEs at 12 and 28, 44 bytes in all; the pin above keeps this address
                // valid while reading.
                var information = new NativeMethods.DynamicTimeZoneInformation
                {
                    Bias = Marshal.ReadInt32(address, 0),
                    StandardBias = Marshal.ReadInt32(address, 4),
                    DaylightBias = Marshal.ReadInt32(address, 8),
                    StandardDate = Marshal.PtrToStructure<NativeMethods.SystemTime>(address + 12),
                    DaylightDate = Marshal.PtrToStructure<NativeMethods.SystemTime>(address + 28),
                    StandardName = timeZone.StandardName,
                    DaylightName = timeZone.DaylightName,
                    TimeZoneKeyName = timeZone.Id
                };
                NativeMethods.EnablePrivilege("SeTimeZonePrivilege");
                if (!NativeMethods.SetDynamicTimeZoneInformation(ref information)) throw new Win32Exception();
            }
            finally
            {
                handle.Free();
            }
            // Otherwise TimeZoneInfo.Local keeps returning the zone cached before the change.
            TimeZoneInfo.ClearCachedData();
            Log.Info($"Time zone set to {timeZone.Id}");
        }
    }

    public static class TimeConfigService
    {
        public static System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> TimeZones => TimeZoneInfo.GetSystemTimeZones();
    }
}
