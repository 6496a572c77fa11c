/*
 * Gets and sets the sound scheme setting, which is held as a string.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface ISoundSchemeConfigProvider
    {
        string SoundScheme { get; set; }
    }
}
