/*
 * Gets and sets the UAC setting, which is held as an int.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IUACConfigProvider
    {
        int UAC { get; set; }
    }
}
