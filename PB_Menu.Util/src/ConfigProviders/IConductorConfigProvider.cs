/*
 * Exposes the stored Conductor executable path, install folder and auto-start settings;
 * SaveConductorInfo writes path, auto-start flag and delay in one call.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IConductorConfigProvider
    {
        string ConductorPath { get; }
        string ConductorInstallDirectoryPath { get; }
        bool ConductorAutoStartEnabled { get; }
        int ConductorAutoStartDelay { get; }
        void SaveConductorInfo(string path, bool autoStart, int delay);
    }
}
