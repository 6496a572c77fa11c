// Stand-in for the maker's Sellaza.Net.Protocol.PbRemoting: one parsed
// "(PbRemoting,<address>,<Command>,<args…>)" message.
using System.Net;

namespace Sellaza.Net.Protocol.PbRemoting
{
    public class PbRemotingMessage
    {
        /// <summary>
        /// A message addressed to one machine.
        /// </summary>
        public PbRemotingMessage(IPAddress ipAddress, string command, string[] arguments)
        {
            IPAddress = ipAddress;
            Command = command;
            Arguments = arguments;
        }

        /// <summary>
        /// A message to every machine: no address, the first field is the command.
        /// </summary>
        public PbRemotingMessage(string command, string[] arguments)
            : this(null, command, arguments)
        {
        }

        public IPAddress IPAddress { get; }
        public string Command { get; }
        public string[] Arguments { get; set; }
    }
}
