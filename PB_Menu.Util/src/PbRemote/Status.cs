/*
 * Gives a two-state outcome, Success or Error, for remoting results.
 */
namespace PB_Menu.Util.PbRemote
{
    public enum Status
    {
        Success,
        Error
    }
}
