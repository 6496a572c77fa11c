/*
 * Contract for reading and writing one DPI scaling switch.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IForceDpiScalingConfigProvider
    {
        bool ForceDpiScaling { get; set; }
    }
}
