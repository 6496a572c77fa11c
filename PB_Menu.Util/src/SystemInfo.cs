using System.Linq;
using System.Security.Principal;


namespace PB_Menu.Util
{
    /// <summary>
    /// Contains methods to statically get system information on a Windows system, taken from WMI and the registry.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Gets operating system information. This method retrieves details such as the OS name, caption, architecture,
        /// and service pack version through WMI and returns them as a tuple.
        /// </summary>
        /// <returns>
        /// A tuple containing the operating system details.
        /// </returns>
        public static (string, string, string, string) GetOperatingSystemInfo()
        {

            // All four fields start empty, so a missing WMI property or an empty result comes back
            // as "" rather than null.
            string osName = "";
            string osCaption = "";
            string osArchitecture = "";
            string osServicePack = "";
            using System.Management.ManagementObjectSearcher searcher =
                new System.Management.ManagementObjectSearcher("select * from Win32_OperatingSystem");
            using System.Management.ManagementObjectCollection results = searcher.Get();

            // Every property is read on each pass, so if the query returned more than one instance
            // the last one's values would win; Win32_OperatingSystem normally yields a single row.
            foreach (System.Management.ManagementBaseObject managementObject in results)
            {
                if (managementObject["Name"] != null)
                {
                    osName = managementObject["Name"].ToString();
                }

                if (managementObject["Caption"] != null)
                {
                    osCaption = managementObject["Caption"].ToString();
                }
                if (managementObject["OSArchitecture"] != null)
                {
                    osArchitecture = managementObject["OSArchitecture"].ToString();
                }
                // CSDVersion stays null when no service pack is installed, leaving osServicePack
                // empty.
                if (managementObject["CSDVersion"] != null)
                {
                    osServicePack = managementObject["CSDVersion"].ToString();
                }

            }
            return (osName, osCaption, osArchitecture, osServicePack);
        }
        /// <summary>
        /// Gets processor information. This method retrieves the processor name from the registry and returns it.
        /// </summary>
        /// <returns>
        /// A string containing the processor name.
        /// </returns>
        public static string GetProcessorInfo()
        {
            string processorName = "";
            // Only processor 0 is read; the key is opened read-only and disposed on return.
            using Microsoft.Win32.RegistryKey processorKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            // A missing key makes the method return an empty string instead of throwing.
            if (processorKey == null)
            {
                return processorName;
            }
            if (processorKey.GetValue("ProcessorNameString") != null)
            {
                processorName = processorKey.GetValue("ProcessorNameString").ToString();
            }
            return processorName;
        }

        /// <summary>
        /// Checks if the current user has administrative privileges.
        /// </summary>
        /// <returns>
        /// Returns true if the user has administrative privileges; otherwise, false.
        /// </returns>
        public static bool IsRunningAsAdmin()
        {
            // IsInRole checks the current token, so under UAC a non-elevated process run by an
            // administrator returns false.
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
