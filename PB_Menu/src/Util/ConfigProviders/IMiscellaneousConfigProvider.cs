/*
 * Contract for reading and writing one file-execution permission flag.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IMiscellaneousConfigProvider
    {
        bool AllowFileExecution { get; set; }
    }
}
