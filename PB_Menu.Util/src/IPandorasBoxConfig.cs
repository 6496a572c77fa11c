/*
 * Holds the PB system path, domain and mode, together with the auto-start settings: enabled flag,
 * delay, mode, and whether to check for a running process.
 */
namespace PB_Menu.Util
{
    public interface IPandorasBoxConfig
    {
        string PBSystemPath { get; set; }
        int PBSystemDomain { get; set; }
        bool PBSystemMode { get; set; }
        bool PBAutoStartEnabled { get; set; }
        int PBAutoStartDelay { get; set; }
        bool PBAutoStartMode { get; set; }
        bool PBAutoStartCheckProcess { get; set; }
    }
}
