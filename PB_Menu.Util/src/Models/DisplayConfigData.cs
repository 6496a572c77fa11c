/*
 * Describes one display mode (width, height and refresh rate) plus flags for the current mode and
 * for a disable entry. It formats the mode for selection lists and builds the matching EDID file
 * name.
 */
namespace PB_Menu.Util.Models
{
    public class DisplayConfigData
    {
        public string CustomName { get; set; } = "";
        public int Width { get; set; }
        public int Height { get; set; }
        public double RefreshRate { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsDisableOption { get; set; }
        public string EdidString { get; set; } = "";

        public DisplayConfigData()
        {
        }

        public DisplayConfigData(int width, int height, double refreshRate, bool isCurrent = false, string customName = "")
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            IsCurrent = isCurrent;
            CustomName = customName;
            IsDisableOption = false;
        }

        public string FixEdidFileName => $"{Width}x{Height}@{RefreshRate:f0}_{CustomName}.edid";

        public override string ToString()
        {
            // Disable takes precedence over offline; an all-zero mode, as the parameterless
            // constructor leaves it, shows as offline.
            if (IsDisableOption)
                return "-- disable --";

            if (Width == 0 && Height == 0 && RefreshRate == 0.0)
                return "-- offline --";

            var customNameString = string.IsNullOrEmpty(CustomName) ? "" : " [" + CustomName + "]";

            // For 1920x1080 at 59.94, current, named Main, this gives 1920x1080 @59.94 (current)
            // [Main]; the two decimals follow the current culture.
            return $"{Width}x{Height} @{RefreshRate:f2}{(IsCurrent ? " (current)" : "")}{customNameString}";
        }
    }
}
