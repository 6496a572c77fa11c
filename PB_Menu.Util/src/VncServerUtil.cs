/*
 * Restarts a Windows service by name, tvnserver unless another is given, stopping it first when it
 * is not already stopped, and logs any failure instead of throwing.
 */
using System;
using System.ServiceProcess;
using Sellaza.Log;

namespace PB_Menu.Util
{
    /// <summary>
    /// Restarts the VNC server's Windows service.
    /// </summary>
    public class VncServerUtil
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(VncServerUtil));
        private readonly string _serviceName;

        /// <summary>
        /// Who asked for the VNC server to be (re)started.
        /// </summary>
        public enum RunVNCSource
        {
            ResetCommand
        }

        public VncServerUtil(string serviceName = "tvnserver")
        {
            _serviceName = serviceName;
        }

        public void ResetVncServer(RunVNCSource source)
        {
            Log.Info($"Reset VNC server ({source})");
            try
            {
                using (var service = new ServiceController(_serviceName))
                {
                    // An already stopped service is only started; if stopping takes over 10
                    // seconds, WaitForStatus throws, the catch logs it and Start is never reached.
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    }
                    service.Start();
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot reset VNC server. Error: " + e.Message);
            }
        }
    }
}
