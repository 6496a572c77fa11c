// Stand-in for the maker's Sellaza.Net library: a connection runs a connect function that yields a
// client, raises NetEvent with a DataClientNetEvent for each datagram or chunk received, and sends.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Log;

namespace Sellaza.Net
{
    public class NetEvent : EventArgs
    {
    }

    public class DataClientNetEvent : NetEvent
    {
        public DataClientNetEvent(byte[] bytes, IPEndPoint remoteEndPoint)
        {
            Bytes = bytes;
            RemoteEndPoint = remoteEndPoint;
        }

        public byte[] Bytes { get; }
        public IPEndPoint RemoteEndPoint { get; }
    }

    /// <summary>
    /// A connected or bound socket. ReceiveAsync gives null bytes once the peer has closed.
    /// </summary>
    public interface IClientWrapper : IDisposable
    {
        Task<(byte[] Bytes, IPEndPoint RemoteEndPoint)> ReceiveAsync();
        void Send(byte[] bytes, IPEndPoint remoteEndPoint);
    }

    public class Connection
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(Connection));
        private readonly object _lock = new object();
        private Func<CancellationToken, Task<IClientWrapper>> _connect;
        private CancellationTokenSource _source;
        private IClientWrapper _client;

        public event EventHandler<NetEvent> NetEvent;

        public void SetConnection(Func<CancellationToken, Task<IClientWrapper>> connect)
        {
            _connect = connect;
        }

        /// <summary>
        /// Runs the connect function at once, so a listening socket is bound when this returns,
        /// then receives in the background until Disconnect.
        /// </summary>
        public void Connect()
        {
            Disconnect();
            var source = new CancellationTokenSource();
            Task<IClientWrapper> connecting;
            try
            {
                connecting = _connect(source.Token);
            }
            catch (Exception e)
            {
                connecting = Task.FromException<IClientWrapper>(e);
            }
            lock (_lock)
            {
                _source = source;
            }
            Task.Run(() => ReceiveLoop(connecting, source));
        }

        private async Task ReceiveLoop(Task<IClientWrapper> connecting, CancellationTokenSource source)
        {
            IClientWrapper client = null;
            try
            {
                client = await connecting;
                lock (_lock)
                {
                    if (source.IsCancellationRequested) return;
                    _client = client;
                }
                while (!source.IsCancellationRequested)
                {
                    var (bytes, remote) = await client.ReceiveAsync();
                    if (bytes == null) break;
                    try
                    {
                        NetEvent?.Invoke(this, new DataClientNetEvent(bytes, remote));
                    }
                    catch (Exception e)
                    {
                        // A failing handler does not end the connection.
                        Log.Error("NetEvent handler failed: " + e.Message);
                    }
                }
            }
            catch (Exception e) when (!source.IsCancellationRequested)
            {
                Log.Error("Connection failed: " + e.Message);
            }
            catch (Exception)
            {
                // Disconnect closed the socket under a pending receive.
            }
            finally
            {
                client?.Dispose();
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                _source?.Cancel();
                _source = null;
                _client?.Dispose();
                _client = null;
            }
        }

        public void Send(byte[] bytes, IPEndPoint remoteEndPoint = null)
        {
            IClientWrapper client;
            lock (_lock)
            {
                client = _client;
            }
            if (client == null)
            {
                Log.Error("Send without a connection");
                return;
            }
            client.Send(bytes, remoteEndPoint);
        }
    }
}
