namespace PB_Menu.Util.ConfigProviders
{
    public interface IWindowsUpdatesConfigProvider
    {
        bool AllowWindowsUpdates { get; set; }
    }
}
