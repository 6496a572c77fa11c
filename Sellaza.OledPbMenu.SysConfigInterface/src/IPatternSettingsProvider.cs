/*
 * Lists patterns, reports the selected one's index, and saves a choice.
 */
namespace Sellaza.OledPbMenu.SysConfigInterface;

public interface IPatternSettingsProvider
{
    string[] GetPatterns();
    int GetCurrentPatternIndex();
    bool SavePattern(string pattern);
}
