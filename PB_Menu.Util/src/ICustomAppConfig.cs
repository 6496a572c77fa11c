/*
 * Holds custom application entries keyed by int, and the whole dictionary can be replaced.
 */
using System.Collections.Generic;

namespace PB_Menu.Util
{
    public interface ICustomAppConfig
    {
        Dictionary<int, CustomAppInfo> CustomAppDictionary { get; set; }
    }
}
