namespace PB_Menu.Util.ConfigProviders
{
    public interface ITaskbarConfigProvider
    {
        bool EnableTaskbarUponStart { get; set; }
    }
}
