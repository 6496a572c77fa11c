/*
 * Manages one PbRemoting multicast connection per connected network adapter and routes incoming
 * messages through a chain of command handlers. StartPbRemotingService gets the connected adapters
 * from the injected source and creates a connection bound to each adapter's address on port 49999.
 * Each connection talks to the multicast group on port 49998 and is subscribed before it connects.
 * StopPbRemotingService disconnects everything and disposes the subscriptions, and SendReply sends
 * back through the connections bound to a given address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Sellaza.Core;
using PB_Menu.Util.PbRemote.RequestHandlers;
using Sellaza.Log;
using Sellaza.Core.Models;
using Sellaza.Net.Protocol.PbRemoting;

namespace PB_Menu.Util.PbRemote
{
    public class PbRemotingService
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PbRemotingService));

        private readonly List<IPbRemotingCommandHandler> _handlers;

        private readonly IPEndPoint _local = new IPEndPoint(IPAddress.Any, 49999);
        private readonly IPEndPoint _remote = new IPEndPoint(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["PbRemotingGroup"] ?? "239.0.0.12"), 49998);
        private readonly List<PbRemotingConnection> _connections = new List<PbRemotingConnection>();

        private readonly Func<IEnumerable<NetworkInfo>> _getAdapters;
        private readonly Func<IPAddress, IPAddress, bool> _checkIfMyIp;

        private CompositeDisposable _disposable = new CompositeDisposable();

        public PbRemotingService(List<IPbRemotingCommandHandler> handlers,
            Func<IEnumerable<NetworkInfo>> getAdapters,
            Func<IPAddress, IPAddress, bool> checkIfMyIp)
        {
            _handlers = handlers;
            _getAdapters = getAdapters;
            _checkIfMyIp = checkIfMyIp;
        }

        public void StartPbRemotingService()
        {
            // Restarting first tears down the previous connections and subscriptions, so repeated
            // calls don't stack duplicate listeners.
            if (_connections.Any())
                StopPbRemotingService();
            _disposable = new CompositeDisposable();
            var ips = _getAdapters().Where(x => x.IsConnected && x.IpAddress != null).Select(x => x.IpAddress).ToList();
            foreach (var ip in ips)
            {
                Log.Info($@"Create Remote connection on {ip}");
                var conn = new PbRemotingConnection(_remote, new IPEndPoint(ip, 49999));
                // Each subscription carries its adapter address as receiverIp, so the target check
                // runs against the interface that received the message. Subscribing before Connect
                // attaches the event handler before data can arrive.
                conn.PbRemoteMessageObservable.Subscribe(m => HandlePbRemoteMessage(m, ip))
                    .DisposeWith(_disposable);
                conn.Connect();
                _connections.Add(conn);
            }
        }

        public void StopPbRemotingService()
        {
            foreach (var pbRemotingConnection in _connections)
            {
                Log.Info($@"Disconnect on {pbRemotingConnection.LocalEndpoint.Address}");
                pbRemotingConnection.Disconnect();
            }

            _connections.Clear();
            _disposable.Dispose();
        }

        private void HandlePbRemoteMessage(PbRemotingMessage msg, IPAddress receiverIp)
        {
            // A null message is what the connection emits for text it couldn't parse, so it is
            // dropped here.
            if (_handlers == null || msg == null)
                return;

            // A message with a target address is dropped unless _checkIfMyIp accepts it for this
            // interface. A message without one reaches the handlers unchecked.
            if (msg.IPAddress != null && !_checkIfMyIp(msg.IPAddress, receiverIp)) return;

            foreach (var handler in _handlers)
            {
                // Handlers are tried in list order, and the first one that returns true ends the
                // dispatch.
                if (handler.ProcessPbRemotingCommand(msg))
                {
                    return;
                }
            }
        }

        public void SendReply(string data, IPAddress address)
        {
            foreach (var pbRemotingConnection in _connections)
            {
                // Matching uses IPAddress value equality. A connection without a local endpoint
                // always sends, and if nothing matches, no reply goes out.
                if (pbRemotingConnection.LocalEndpoint == null || pbRemotingConnection.LocalEndpoint.Address.Equals(address))
                {
                    Log.Trace($@"Send reply to {pbRemotingConnection.LocalEndpoint}");
                    pbRemotingConnection.Send(data);
                }
            }
        }
    }
}
