/*
 * Gets and sets the AllowFileExecution flag as a readable, writable setting.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IRemotingConfigProvider
    {
        bool AllowFileExecution { get; set; }
    }
}
