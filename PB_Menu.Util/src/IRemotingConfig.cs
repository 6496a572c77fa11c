/*
 * Gets and sets the AllowFileExecution flag for remoting as a readable, writable setting.
 */
namespace PB_Menu.Util
{
    public interface IRemotingConfig
    {
        bool AllowFileExecution { get; set; }
    }
}
