/*
 * Gets and sets the VNC server password as a string and its port as an int.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IVncServerConfigConfigProvider
    {
        string VncServerPassword { get; set; }
        int VncServerPort { get; set; }
    }
}
