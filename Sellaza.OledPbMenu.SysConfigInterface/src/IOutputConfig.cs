/*
 * Declares the display output contract: querying resolutions, ports and mosaic state, setting the
 * current output, and saving or resetting it.
 */
using Sellaza.Core.Models;

namespace Sellaza.OledPbMenu.SysConfigInterface;

public interface IOutputConfig
{
    void InitializeOutputConfig();
    OutputInfo GetCurrentOutputInfo();

    void SetCurrentOutputInfo(string resolution, bool isMosaic);
    string[] OutputInfos { get; }
    bool[] GetOutputPorts();

    string[] GetAllAvailableResolutions();
    void GetAllOutputInfos();
    bool IsMosaic();
    bool SaveOutputConfig();
    bool ResetOutput();
}
