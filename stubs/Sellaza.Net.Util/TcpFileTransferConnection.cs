// Stand-in for the maker's Sellaza.Net.Util: sends one file to a TCP peer and tells when done.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Log;

namespace Sellaza.Net.Util
{
    public class TcpFileTransferConnection : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(TcpFileTransferConnection));
        private readonly IPEndPoint _localEndPoint;
        private readonly string _filePath;
        private readonly CancellationTokenSource _source = new CancellationTokenSource();
        private readonly TcpClient _client = new TcpClient();

        /// <summary>
        /// status is "Success" or "Error".
        /// </summary>
        public delegate void FileTransferCompleteDelegate(TcpFileTransferConnection conn, IPEndPoint remoteEndPoint, string status);

        public event FileTransferCompleteDelegate FileTransferCompleteEvent;

        public TcpFileTransferConnection(IPEndPoint remoteEndPoint, IPEndPoint localEndPoint, string filePath)
        {
            RemoteEndPoint = remoteEndPoint;
            _localEndPoint = localEndPoint;
            _filePath = filePath;
        }

        public IPEndPoint RemoteEndPoint { get; }

        /// <summary>
        /// Connects and sends the file in the background, then raises FileTransferCompleteEvent.
        /// </summary>
        public void Connect()
        {
            Task.Run(async () =>
            {
                var status = "Success";
                try
                {
                    _client.Client.Bind(_localEndPoint);
                    await _client.ConnectAsync(RemoteEndPoint.Address, RemoteEndPoint.Port);
                    using (var file = File.OpenRead(_filePath))
                    {
                        await file.CopyToAsync(_client.GetStream(), 8192, _source.Token);
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"File transfer to {RemoteEndPoint} failed: {e.Message}");
                    status = "Error";
                }
                FileTransferCompleteEvent?.Invoke(this, RemoteEndPoint, status);
            });
        }

        public void Send(string message)
        {
            try
            {
                var bytes = Encoding.ASCII.GetBytes(message);
                _client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Log.Error($"Send to {RemoteEndPoint} failed: {e.Message}");
            }
        }

        public void Disconnect()
        {
            _source.Cancel();
            _client.Close();
        }

        public void Dispose()
        {
            Disconnect();
            _source.Dispose();
        }
    }
}
