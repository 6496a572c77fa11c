/*
 * Reads the automatic user login flag and sets it, optionally with a user name and password,
 * returning a bool.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IAutoUserLoginConfigProvider
    {
        bool AutoUserLogin { get; }
        bool SetAutoUserLogin(bool value, string userName = "", string password = "");
    }
}
