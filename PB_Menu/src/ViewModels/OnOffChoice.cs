namespace PB_Menu.ViewModels
{
    public enum OnOffChoice
    {
        Off,
        On
    }

    /// <summary>
    /// One item of the settings window.
    /// </summary>
    public interface IConfigurationItemViewModel
    {
    }
}
