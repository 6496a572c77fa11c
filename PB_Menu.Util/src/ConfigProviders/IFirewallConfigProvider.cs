/*
 * Gets and sets the firewall on/off state separately for the private, domain and public profiles.
 */
namespace PB_Menu.Util.ConfigProviders
{
    public interface IFirewallConfigProvider
    {
        bool FirewallPrivateOn { get; set; }
        bool FirewallDomainOn { get; set; }
        bool FirewallPublicOn { get; set; }
    }
}
