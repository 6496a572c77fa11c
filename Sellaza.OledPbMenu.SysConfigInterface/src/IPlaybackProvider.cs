namespace Sellaza.OledPbMenu.SysConfigInterface;

/// <summary>
/// Playback contract joined by ISystemConfigProvider; it declares no members yet.
/// </summary>
public interface IPlaybackProvider
{
}
