/*
 * Receives PbRemoting commands and installer data over a TCP listener and turns each received
 * block into a PbRemotingMessage or null. A command text replaces _lastPbRemoteCommand. Other
 * blocks, while that command is ReceivePBInstaller, are buffered in _bytesList and reported
 * through the same message object. An InstallPB command writes the buffered blocks to a file under
 * a fixed base directory. The buffer, counters and last command are state shared across calls of
 * the parsing lambda, which relies on the synchronized event stream to see blocks one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    public class PbRemotingTcpConnection
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PbRemotingConnection));

        private readonly Connection _connection = new Connection();

        private const int maxDatagramSize = 8192;

        /// <summary>
        /// Later data blocks mutate this same instance's Arguments, so a subscriber that keeps the
        /// object sees those changes.
        /// </summary>
        private PbRemotingMessage _lastPbRemoteCommand;

        private List<byte[]> _bytesList = new List<byte[]>();

        /// <summary>
        /// Byte and block counts since the last command, used only for debug logging.
        /// </summary>
        private int totalBytes;
        private int count;

        public PbRemotingTcpConnection(IPEndPoint localEp)
        {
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
                        // A payload the command pattern doesn't match is treated as a raw data
                        // block. It is counted, and it is kept only when the last command is
                        // exactly ReceivePBInstaller (case-sensitive).
                        if (match.Groups.Count < 3)
                        {
                            totalBytes += d.Bytes.Length;
                            count++;
                            Log.Debug($"TotalBytes {totalBytes}");
                            Log.Debug($"Received {d.Bytes.Length} bytes, Count {count}");
                            if (_lastPbRemoteCommand == null || !_lastPbRemoteCommand.Command.Equals("ReceivePBInstaller"))
                                return null;

                            _bytesList.Add(d.Bytes);

                            // The block's ASCII text goes into Arguments[2], or is appended when
                            // there are fewer than three arguments. Example: with arguments
                            // "a","b", the first block becomes the third argument and each later
                            // block overwrites it.
                            if (_lastPbRemoteCommand.Arguments.Length < 3)
                            {
                                var newArgs = _lastPbRemoteCommand.Arguments.ToList();
                                newArgs.Add(Encoding.ASCII.GetString(d.Bytes));
                                _lastPbRemoteCommand.Arguments = newArgs.ToArray();
                            }
                            else
                            {
                                _lastPbRemoteCommand.Arguments[2] = Encoding.ASCII.GetString(d.Bytes);
                            }

                            // The same instance is returned for every block, so subscribers see
                            // ReceivePBInstaller once per block.
                            return _lastPbRemoteCommand;
                        }

                        var ip = match.Groups[1].Value;
                        totalBytes = 0;
                        count = 0;
                        Log.Trace("Received " + Encoding.UTF8.GetString(d.Bytes) + " from " + d.RemoteEndPoint.ToString());
                        if (IPAddress.TryParse(ip, out var target))
                            _lastPbRemoteCommand = new PbRemotingMessage(target, match.Groups[2].Captures[0].Value,
                                match.Groups[2].Captures.OfType<Capture>().Skip(1).Select(c => c.Value).ToArray());
                        else
                            _lastPbRemoteCommand = new PbRemotingMessage(ip,
                                match.Groups[2].Captures.OfType<Capture>().Select(c => c.Value).ToArray());

                        // InstallPB uses Arguments[0] as the file name and writes only when the
                        // resolved path still starts with the base directory. Example: "setup.exe"
                        // resolves to C:\temp\test\setup.exe and is written, while "..\setup.exe"
                        // resolves to C:\temp\setup.exe and is only logged.
                        if (_lastPbRemoteCommand.Command.Equals("InstallPB"))
                        {
                            var baseDir = Path.GetFullPath("C:\\temp\\test\\");
                            var filePath = Path.GetFullPath(Path.Combine(baseDir, _lastPbRemoteCommand.Arguments[0]));
                            if (filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            {
                                // FileMode.Create overwrites an existing file, and the blocks are
                                // written in arrival order.
                                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                {
                                    var chunkNumber = 0;
                                    foreach (var t in _bytesList)
                                    {
                                        chunkNumber++;
                                        Log.Info($"{chunkNumber} : {t.Length}");
                                        stream.Write(t, 0, t.Length);
                                    }
                                }
                            }
                            else
                            {
                                Log.Error($"Invalid installer file name {_lastPbRemoteCommand.Arguments[0]}");
                            }
                        }

                        // Every parsed command, not only InstallPB, discards the buffer, so only
                        // blocks received since the preceding command are ever written.
                        _bytesList = new List<byte[]>();
                        return _lastPbRemoteCommand;
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a command without captures, is logged, and the
                        // block yields null.
                        Log.Error(ex.Message);
                    }

                    return null;
                });
            Configure(localEp);
        }

        public IObservable<PbRemotingMessage> PbRemoteMessageObservable { get; }

        public void Configure(IPEndPoint localEp = null)
        {
            if (localEp != null)
            {
                _connection.SetConnection(TcpExtensions.ListenTcp(
                    localEp ?? new IPEndPoint(IPAddress.Any, 0), maxDatagramSize));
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
            // No endpoint is passed here, unlike the UDP connection, so the Connection decides
            // where the bytes go.
            _connection.Send(messageBytes);
        }
    }
}
