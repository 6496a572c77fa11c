/*
 * Claims the screen calibration and output mode commands, with and without the All suffix, by
 * returning true for each; every other command returns false.
 */
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public class PbOutputRequestHandler : IPbRemotingCommandHandler
    {
        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            switch (msg.Command)
            {
                // Returning true means these commands are reported as handled, with no work done
                // in this class.
                case "ScreenCalAll":
                    return true;
                case "ScreenCal":
                    return true;
                case "SetOutputMode":
                    return true;
                case "SetOutputModeAll":
                    return true;
                default:
                    return false;
            }
        }

        private delegate void m_DoGuiUpdates(string arg);
        private static readonly ILog Log = LogManager.GetLog(typeof(PbOutputRequestHandler));
    }
}
