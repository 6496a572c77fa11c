/*
 * Declares test-pattern display settings: the last pattern ID, a read-only resolutions string, and
 * overlay and menu flags.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface ITestPatternConfigProvider
    {
        /// <summary>
        /// Held as a byte, so stored IDs range from 0 to 255.
        /// </summary>
        byte LastTestPatternID { get; set; }
        string ScreenResolutionsForTestPatterns { get; }
        bool ShowComputerName { get; set; }
        bool ShowIpAddress { get; set; }
        bool ShowDisplayID { get; set; }
        bool MenuAboveTestPattern { get; set; }

        /// <summary>
        /// Sets three of the overlay flags in one call.
        /// </summary>
        void SaveTestpatternInfo(bool showComputerName, bool showDisplayID, bool showIpAddress);
    }
}
