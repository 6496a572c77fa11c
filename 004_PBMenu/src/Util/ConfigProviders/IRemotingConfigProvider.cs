namespace PB_Menu.Util.ConfigProviders
{
    public interface IRemotingConfigProvider
    {
    }

    /// <summary>
    /// Read-only here, although the implementing class also exposes setters.
    /// </summary>
    public interface IVncServerConfigConfigProvider
    {
        string VncServerPassword { get; }
        int VncServerPort { get; }
    }
}
