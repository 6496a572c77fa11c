/*
 * Contract for reading and writing one license-acceptance flag.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IWindowsEulaConfigProvider
    {
        bool WindowsEulaAccepted { get; set; }
    }
}
