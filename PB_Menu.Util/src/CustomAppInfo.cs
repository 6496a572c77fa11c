/*
 * A mutable record for one custom application slot. The constructor fills in placeholder values,
 * and callers can overwrite any of them through the setters.
 */
using System;

namespace PB_Menu.Util
{
    public class CustomAppInfo
    {
        public CustomAppInfo(int defaultIndex)
        {
            Index = defaultIndex;
            // For example, index 0 gives "Custom Application #1".
            Name = $"Custom Application #{defaultIndex + 1}";
            Path = null;
            IconPath = null;
            AutoStart = false;
            Delay = 3;
        }

        public int Index { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string IconPath { get; set; }
        public int Delay { get; set; }
        public bool AutoStart { get; set; }
    }
}
