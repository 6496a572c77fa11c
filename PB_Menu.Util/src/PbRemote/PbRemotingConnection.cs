/*
 * Wraps a UDP multicast connection that exchanges PbRemoting text messages. The constructor builds
 * PbRemoteMessageObservable from the shared Connection's NetEvent events and then calls Configure.
 * Configure points that Connection either at a multicast listener or at a factory that never
 * produces a client. Connect must follow before any data flows. Each received datagram is parsed
 * into a PbRemotingMessage or null, and Send writes ASCII text to the remote endpoint stored by
 * Configure.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net;
using Sellaza.Net.Protocol.PbRemoting;

namespace PB_Menu.Util.PbRemote
{
    public class PbRemotingConnection
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PbRemotingConnection));

        private readonly Connection _connection = new Connection();

        public IPEndPoint LocalEndpoint { get; private set; }

        private IPEndPoint _remoteEp;

        public PbRemotingConnection(IPEndPoint remoteEp, IPEndPoint localEp)
        {
            // Synchronize serializes event delivery, so the parsing lambda below never runs
            // concurrently for one subscriber.
            var connectionObservable = Observable
                .FromEventPattern<NetEvent>(h => _connection.NetEvent += h, h => _connection.NetEvent -= h)
                .Synchronize();
            PbRemoteMessageObservable = connectionObservable
                .SelectNotNull(ev => ev.EventArgs as DataClientNetEvent)
                .Where(e => e.Bytes != null)
                .Select(d =>
                {
                    try
                    {
                        var match = Regex.Match(Encoding.UTF8.GetString(d.Bytes),
                            @"^\(PbRemoting,([^,]+)(?:,([^,]+)?)*\)$", RegexOptions.IgnoreCase);
                        if (match.Groups.Count < 3) return null;
                        var ip = match.Groups[1].Value;
                        Log.Trace("Received " + Encoding.UTF8.GetString(d.Bytes) + " from " + d.RemoteEndPoint.ToString());
                        // If the target parses as an IP, the first capture becomes the command and
                        // the rest become its arguments. Otherwise the raw target text and all
                        // captures go to the other constructor.
                        if (IPAddress.TryParse(ip, out var target))
                            return new PbRemotingMessage(target, match.Groups[2].Captures[0].Value,
                                match.Groups[2].Captures.OfType<Capture>().Skip(1).Select(c => c.Value).ToArray());
                        return new PbRemotingMessage(ip,
                            match.Groups[2].Captures.OfType<Capture>().Select(c => c.Value).ToArray());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }

                    return null;
                });
            Configure(remoteEp, localEp);
        }

        public void Configure(IPEndPoint remoteEp, IPEndPoint localEp = null)
        {
            // A non-null remote endpoint binds a multicast listener to localEp, or to any address
            // on port 0 when localEp is null.
            if (remoteEp != null)
            {
                _remoteEp = remoteEp;
                LocalEndpoint = localEp;
                _connection.SetConnection(UdpExtension.ListenUdpMultiCast(
                    localEp ?? new IPEndPoint(IPAddress.Any, 0), remoteEp));
            }
            else
            {
                // This local function never returns a client: it always throws once token.Wait()
                // completes.
                async Task<IClientWrapper> WaitForConnection(CancellationToken token)
                {
                    await token.Wait();
                    throw new OperationCanceledException();
                }

                _connection.SetConnection(WaitForConnection);
            }
        }

        public IObservable<PbRemotingMessage> PbRemoteMessageObservable { get; }

        public void Connect()
        {
            _connection.Connect();
        }

        public void Disconnect()
        {
            _connection.Disconnect();
        }

        public void Send(string message)
        {
            var messageBytes = Encoding.ASCII.GetBytes(message);
            // _remoteEp is null when the instance was built with a null remote endpoint, hence the
            // null-conditional here.
            Log.Trace($@"{DateTime.Now} Send reply via UDP to {_remoteEp?.Address}");
            _connection.Send(messageBytes, _remoteEp);
        }
    }
}
