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
