/*
 * Starts and stops the application processes in response to remote commands by delegating to the
 * injected PandorasBoxUtil and WidgetDesignerUtil. PBStart, PBStartMaster and PBStartClient call
 * three different start methods, while each All variant repeats its single-target call. Close
 * commands likewise split between the general kill and the client-only kill. Unknown commands
 * return false; every recognised one returns true right after its call, with no check that the
 * process actually started or stopped.
 */
using Sellaza.Core;
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public class PbStartCloseHandler : IPbRemotingCommandHandler
    {
        private readonly PandorasBoxUtil _pbUtil;
        private readonly WidgetDesignerUtil _wdUtil;

        public PbStartCloseHandler(PandorasBoxUtil pbUtil, WidgetDesignerUtil wdUtil)
        {
            _pbUtil = pbUtil;
            _wdUtil = wdUtil;
        }

        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            switch (msg.Command)
            {
                case "PBStart":
                    _pbUtil.RunPandorasBox();
                    return true;
                case "PBStartMaster":
                    _pbUtil.RunPandorasBoxMaster();
                    return true;
                case "PBStartMasterAll":
                    _pbUtil.RunPandorasBoxMaster();
                    return true;
                case "PBStartClient":
                    _pbUtil.RunPandorasBoxClient();
                    return true;
                case "PBStartClientAll":
                    _pbUtil.RunPandorasBoxClient();
                    return true;
                case "PBClose":
                    _pbUtil.KillPandorasBox();
                    return true;
                case "PBCloseAll":
                    _pbUtil.KillPandorasBox();
                    return true;
                case "PBCloseClient":
                    _pbUtil.KillPandorasBoxClient();
                    return true;
                // PBCloseAllClients pairs with PBCloseClient even though its name differs from the
                // All-suffix pattern, and it maps to the same client kill.
                case "PBCloseAllClients":
                    _pbUtil.KillPandorasBoxClient();
                    return true;
                case "StartWidgetDesigner":
                    _wdUtil.RunWidgetDesigner();
                    return true;
                case "CloseWidgetDesigner":
                    _wdUtil.KillWidgetDesigner();
                    return true;
            }

            return false;
        }
    }
}
