namespace PB_Menu.Util.ConfigProviders
{
    public interface IForceDpiScalingConfigProvider
    {
        bool ForceDpiScaling { get; set; }
    }
}
