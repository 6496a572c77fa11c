/*
 * Exposes the stored Mystique executable path, install folder and auto-start settings;
 * SaveMystiqueInfo writes path, auto-start flag and delay in one call.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IMystiqueConfigProvider
    {
        string MystiquePath { get; }
        string MystiqueInstallDirectoryPath { get; }
        bool MystiqueAutoStartEnabled { get; }
        int MystiqueAutoStartDelay { get; }
        void SaveMystiqueInfo(string path, bool autoStart, int delay);
    }
}
