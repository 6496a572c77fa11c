/*
 * Receives UDP multicast datagrams through a Connection and turns those that start with the
 * PB_EN_HEALTH tag into PbHealthItem objects. The constructor builds PbHealthMessageObservable
 * from the connection's NetEvent, then calls Configure, which binds the connection to a local port
 * and a remote multicast endpoint. Nothing flows until Connect is called and a subscriber
 * attaches. Packets that fail to parse come out as null items instead of errors, so subscribers
 * must filter them out. Dispose only disconnects the connection.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net;

namespace PB_Menu.Util.PbRemote
{
    public class PbHealthConnection : IDisposable
    {
        private readonly int _localPort;
        /// <summary>
        /// The network source; Configure sets what it listens to, and Connect and Disconnect start
        /// and stop it.
        /// </summary>
        private readonly Connection _connection = new Connection();

        private static readonly ILog _log = LogManager.GetLog(typeof(PbHealthConnection));
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private IPEndPoint _remoteEp;

        public PbHealthConnection(IPEndPoint remoteEp, int localPort)
        {
            _localPort = localPort;
            // FromEventPattern attaches the NetEvent handler only when something subscribes.
            // Synchronize serializes events raised on different threads, so the operators below
            // never run at the same time.
            var messageObservable = Observable.FromEventPattern<NetEvent>(
                    h => _connection.NetEvent += h,
                    h => _connection.NetEvent -= h)
                .Synchronize();
            PbHealthMessageObservable = messageObservable
                .SelectNotNull(ev => ev.EventArgs as DataClientNetEvent)
                .Where(e => e.Bytes != null && e.Bytes.Length >= 30 && Encoding.UTF8.GetString(e.Bytes).StartsWith(
                    "PB_EN_HEALTH"))
                .Select(d =>
                {
                    try
                    {
                        var ipBytes = new byte[4];
                        var sysMemBytes = new byte[4];
                        var gpuMemBytes = new byte[4];
                        var fpsBytes = new byte[2];

                        // Layout after the tag: bytes 16–19 hold the IP, 20–21 the FPS, 22–25
                        // system memory, 26–29 GPU memory, and byte 30 the window flag.
                        Array.Copy(d.Bytes, 16, ipBytes, 0, 4);
                        Array.Copy(d.Bytes, 20, fpsBytes, 0, 2);
                        Array.Copy(d.Bytes, 22, sysMemBytes, 0, 4);
                        Array.Copy(d.Bytes, 26, gpuMemBytes, 0, 4);
                        // A zero byte means windowed; any other value means not windowed.
                        var windowed = (d.Bytes[30] & 0xFF) == 0;
                        Array.Reverse(ipBytes);
                        var ip = $"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.{ipBytes[3]}";
                        int gpuMemory = 0;
                        int systemMemory = 0;
                        int fps = 0;
                        // Numbers are big-endian in the packet, so on little-endian hosts the
                        // bytes are reversed before BitConverter reads them; FPS bytes 0x00 0x3C
                        // give 60.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(gpuMemBytes);
                            gpuMemory = BitConverter.ToInt32(gpuMemBytes, 0);
                            Array.Reverse(sysMemBytes);
                            systemMemory = BitConverter.ToInt32(sysMemBytes, 0);
                            Array.Reverse(fpsBytes);
                            fps = BitConverter.ToInt16(fpsBytes, 0);
                        }
                        else
                        {
                            gpuMemory = BitConverter.ToInt32(gpuMemBytes, 0);
                            systemMemory = BitConverter.ToInt32(sysMemBytes, 0);
                            fps = BitConverter.ToInt16(fpsBytes, 0);
                        }


                        // TimeStamp is the local time of receipt, not a value read from the
                        // packet.
                        return new PbHealthItem(ip, fps, systemMemory, gpuMemory, windowed, DateTime.Now);
                    }
                    catch (Exception e)
                    {
                        // Any parse exception is logged at trace level and yields a null item, so
                        // the stream keeps running.
                        _log.Trace(e.Message);
                        return null;
                    }
                });
            Configure(remoteEp, new IPEndPoint(IPAddress.Any, _localPort));
        }

        /// <summary>
        /// Can be called again to rebind the connection. A null remote endpoint swaps in a delegate
        /// that awaits the token and then throws OperationCanceledException, so nothing is
        /// received. Without a local endpoint, the listener uses any address and port 0.
        /// </summary>
        public void Configure(IPEndPoint remoteEp, IPEndPoint localEp = null)
        {
            if (remoteEp != null)
            {
                _remoteEp = remoteEp;
                _connection.SetConnection((localEp ?? new IPEndPoint(IPAddress.Any, 0))
                    .ListenUdpMultiCast(remoteEp));
            }
            else
            {
                _connection.SetConnection(async token =>
                {
                    await Sellaza.Core.TaskExtensions.Wait(token);
                    throw new OperationCanceledException();
                });
            }
        }

        public IObservable<PbHealthItem> PbHealthMessageObservable { get; }

        public void Connect()
        {
            _connection.Connect();
        }

        public void Disconnect()
        {
            _connection.Disconnect();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
