/*
 * Answers status queries by calling reply methods on the injected PbRemotingUtil. StatusRequest
 * needs no arguments. The installed-versions and device-details requests need a first argument
 * that parses as an IP address, which is passed to the reply. A missing or unparsable address is
 * logged as an error and the command still returns true, so it is consumed without a reply.
 */
using System.Net;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public class PbStatusRequestHandler : IPbRemotingCommandHandler
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PbStatusRequestHandler));
        private readonly PbRemotingUtil _util;

        public PbStatusRequestHandler(PbRemotingUtil util)
        {
            _util = util;
        }

        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            switch (msg.Command)
            {
                case "StatusRequest":
                    _util.SendStatusReply();
                    return true;
                case "PBInstalledVersionsRequest":
                    // Only the first argument is read; any extra arguments are ignored.
                    if (msg.Arguments.Length < 1)
                    {
                        Log.Error("{0}: Argument missing", msg.Command);
                        return true;
                    }
                    IPAddress deviceIpAddressArg1;
                    // IPAddress.TryParse accepts both IPv4 and IPv6 text but not host names, so a
                    // name given instead of an address is rejected here.
                    if (!IPAddress.TryParse(msg.Arguments[0], out deviceIpAddressArg1))
                    {
                        Log.Error("{0} : Arguments type error (deviceIpAddress)", msg.Command);
                        return true;
                    }

                    _util.SendInstalledVersionReply(deviceIpAddressArg1);
                    return true;
                case "PBDeviceDetailsRequest":
                    if (msg.Arguments.Length < 1)
                    {
                        Log.Error("{0}: Argument missing", msg.Command);
                        return true;
                    }
                    IPAddress deviceIpAddressArg;
                    if (!IPAddress.TryParse(msg.Arguments[0], out deviceIpAddressArg))
                    {
                        Log.Error("{0} : Arguments type error (deviceIpAddress)", msg.Command);
                        return true;
                    }
                    _util.SendPbDeviceDetailsReplyMessage(deviceIpAddressArg);
                    return true;
                default:
                    return false;
            }
        }
    }
}
