/*
 * Pairs an output index with whether it is connected; the constructor sets both, and both stay
 * mutable.
 */
using System;

namespace PB_Menu.Util.Models
{
    public class OutputPort
    {
        public int Index { get; set; }
        public bool IsConnected { get; set; }

        public OutputPort(int index, bool isConnected)
        {
            Index = index;
            IsConnected = isConnected;
        }
    }
}
