/*
 * Combines the network, mode, output, pattern and playback contracts with system power, disk and
 * timer controls.
 */
namespace Sellaza.OledPbMenu.SysConfigInterface;

public interface ISystemConfigProvider : INetworkConfig, IModeConfig, IOutputConfig, 
    IPatternSettingsProvider, IPlaybackProvider
{
    bool RestartSystem();
    bool ShutdownSystem();
    string GetDiskSize();
    
    void RestartTimer();
}
