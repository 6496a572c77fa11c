namespace Sellaza.OledPbMenu.SysConfigInterface;

/// <summary>
/// Mode contract joined by ISystemConfigProvider; it declares no members yet.
/// </summary>
public interface IModeConfig
{
}
