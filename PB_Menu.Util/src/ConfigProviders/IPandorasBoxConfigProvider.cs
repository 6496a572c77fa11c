/*
 * Declares configuration whose path, domain and master-mode values are read-only here and set
 * together through SavePandorasBoxInfo, beside settable auto-start and process-check options.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IPandorasBoxConfigProvider
    {
        string PbSystemPath { get; }
        int PbSystemDomain { get; }
        bool PbSystemModeIsMaster { get; }
        bool PbAutoStartEnabled { get; set; }
        int PbAutoStartDelay { get; set; }
        bool PbRunningCheckProcess { get; set; }
        void SavePandorasBoxInfo(string path, int domain, bool isMaster);
    }
}
