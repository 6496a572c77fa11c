/*
 * Receives one file over TCP from a remote sender. The constructor starts a connection from a
 * given local endpoint to the sender, and the loop writes incoming bytes to the named file. After
 * every chunk it sends a progress message back on the same socket. The transfer ends when the
 * expected size is reached, the peer closes, or Disconnect or Dispose cancels the token, and
 * FileTransferCompleteEvent then reports Success or Error.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net.Util;

namespace PB_Menu.Util.PbRemote
{
    public class TcpFileReceiverConnection : IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly PbRemoteMessageUtil _pbRemoteMessageUtil = new PbRemoteMessageUtil();
        private readonly string _fileName;
        private readonly long _fileSize;
        private readonly IPEndPoint _remoteEp;
        private readonly IPEndPoint _localEp;
        private TcpClient _client;
        /// <summary>
        /// Cancelled by Disconnect and Dispose; the loop condition checks it and the pending read
        /// observes it.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        private static readonly ILog Log = LogManager.GetLog(typeof(TcpFileReceiverConnection));

        public IPEndPoint LocalEndpoint { get; private set; }

        public delegate void FileTransferCompleteEventHandler(
            TcpFileReceiverConnection conn, Status status);

        public event FileTransferCompleteEventHandler FileTransferCompleteEvent;

        public TcpFileReceiverConnection(
            IPEndPoint remoteEp,
            IPEndPoint localEp,
            string fileName,
            long fileSize)
        {
            _remoteEp = remoteEp;
            _localEp = localEp;
            _fileName = fileName;
            _fileSize = fileSize;

            // Not awaited, so the constructor returns at once and failures reach subscribers only
            // through FileTransferCompleteEvent.
            ConnectAsync();
        }

        public async Task ConnectAsync()
        {
            try
            {
                _client = new TcpClient();
                // Binding before connecting makes the connection come from _localEp, the address
                // later reported in progress messages.
                _client.Client?.Bind(_localEp);
                _client.NoDelay = true;
                await _client.ConnectAsync(_remoteEp.Address, _remoteEp.Port);

                //download file
                if (File.Exists(_fileName))
                {
                    // Deleting first matters because OpenOrCreate on an existing file would
                    // overwrite only its start.
                    File.Delete(_fileName);
                }

                var buffer = new byte[8192];
                var totalReceivedBytes = 0L;
                using (var fs = new FileStream(_fileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    while (_client?.GetStream() is NetworkStream stream &&
                           !_source.IsCancellationRequested)
                    {
                        var readBytes = await stream.ReadAsync(buffer, 0, buffer.Length, _source.Token);
                        if (readBytes == 0)
                        {
                            //connection has been closed
                            break;
                        }

                        fs.Write(buffer, 0, readBytes);
                        totalReceivedBytes += readBytes;
                        // The progress counts are cumulative; after three full reads it reports
                        // 24576.
                        var installerFileName = Path.GetFileName(_fileName);
                        var pbDeviceDetailsReplyMessage =
                            _pbRemoteMessageUtil.GetPbInstallerFeedbackMessage(_remoteEp.Address, _localEp.Address, installerFileName, totalReceivedBytes);
                        Send(pbDeviceDetailsReplyMessage);
                        // The loop stops once the expected size is reached, so any further bytes
                        // are left unread.
                        if (totalReceivedBytes >= _fileSize)
                            break;
                    }
                }

                // A connection closed or cancelled before the whole file arrived is an error.
                FileTransferCompleteEvent?.Invoke(this, totalReceivedBytes >= _fileSize ? Status.Success : Status.Error);
            }
            catch (Exception ex)
            {
                // Connect errors and cancellation during ReadAsync both end here and are reported
                // as Error.
                Log.Debug(ex.Message);
                Log.Debug(ex.StackTrace);
                FileTransferCompleteEvent?.Invoke(this, Status.Error);
            }
        }

        public void Disconnect()
        {
            _source.Cancel();
        }

        /// <summary>
        /// Sends ASCII bytes synchronously on the underlying socket, so _client must already be
        /// connected.
        /// </summary>
        public void Send(string message)
        {
            var buffer = Encoding.ASCII.GetBytes(message);
            _client.Client.Send(buffer);
        }

        public void Dispose()
        {
            // Cancels the loop before the client is closed underneath it.
            _source.Cancel();
            _disposable?.Dispose();
            _client?.Close();
            _client?.Dispose();
        }
    }
}
