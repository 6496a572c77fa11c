/*
 * Lets each handler claim a remote command: it returns true when it recognised and handled the
 * command, and false otherwise.
 */
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public interface IPbRemotingCommandHandler
    {
        bool ProcessPbRemotingCommand(PbRemotingMessage msg);
    }
}
