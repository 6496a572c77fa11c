/*
 * Gets and sets a single flag that turns notifications on or off.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface INotificationsConfigProvider
    {
        bool NotificationsOn { get; set; }
    }
}
