namespace PB_Menu.Util.ConfigProviders
{
    public interface IWindowsEulaConfigProvider
    {
        bool WindowsEulaAccepted { get; set; }
    }
}
