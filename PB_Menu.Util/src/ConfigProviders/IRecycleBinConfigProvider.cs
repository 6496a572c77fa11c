/*
 * Gets and sets the ImmediatelyDeleteOn flag for the recycle bin setting.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IRecycleBinConfigProvider
    {
        bool ImmediatelyDeleteOn { get; set; }
    }
}
