/*
 * Declares the network adapter contract: listing adapters, tracking a current one, looking up by
 * index, and saving or applying address settings.
 */
using Sellaza.Core.Models;
using DynamicData;

namespace Sellaza.OledPbMenu.SysConfigInterface;

public interface INetworkConfig
{
    NetworkInfo CurrentNetworkInfo { get; set; }
    NetworkInfo[] NetworkInfos { get; }

    void InitializeNetworkConfig();
    NetworkInfo GetCurrentAdapterInfo(int index);

    /// <summary>
    /// DynamicData cache of adapters, keyed by a string.
    /// </summary>
    IObservableCache<NetworkInfo, string> NetworkAdapterCache { get; }

    string GetHostName();
    bool SaveNetworkConfig(NetworkInfo networkInfos);
    bool ApplyNetworkConfig(string adapterName, string ipAddress, string subnetMask, string gateway, bool isDhcp);
}
