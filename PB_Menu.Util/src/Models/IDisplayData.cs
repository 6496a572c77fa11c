/*
 * Describes one display: its identity, its available, current and selected modes, EDID-derived
 * configurations, and flags for connection and use. Only DisplayId, AvailableConfigDataArray and
 * the two info strings are read-only.
 */
namespace PB_Menu.Util.Models
{
    public interface IDisplayData
    {
        int DisplayId { get; }
        DisplayConfigData[] AvailableConfigDataArray { get; }
        DisplayConfigData CurrentConfigData { get; set; }
        DisplayConfigData[] EdidConfigs { get; set; }
        bool EdidPresent { get; set; }
        bool FixEdid { get; set; }
        string HardwareInfoString { get; }
        int Index { get; set; }
        string InfoString { get; }
        bool IsInUse { get; set; }
        bool PhysicallyConnected { get; set; }
        DisplayConfigData[] ResConfigs { get; set; }
        DisplayConfigData SelectedConfigData { get; set; }
    }
}
