/*
 * Remembers the ID of the last test pattern used, stored as a byte.
 */
namespace PB_Menu.Util
{
    public interface ITestPatternConfig
    {
        byte LastTestPatternID { get; set; }
    }
}
