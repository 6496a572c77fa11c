using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PB_Menu;
using Sellaza.Log;

namespace PBMenu.Tests
{
    /// <summary>
    /// PB Menu's services started as the program starts them, over fresh settings and temp folders,
    /// with a UDP peer on the reply address 127.0.0.1:49998 (the test config's group).
    /// </summary>
    public sealed class RemoteControl : IDisposable
    {
        public static readonly IPEndPoint ServiceEndPoint = new IPEndPoint(IPAddress.Loopback, 49999);
        private readonly UdpClient _peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 49998));
        private readonly string _logFilePath = LogManager.LogFilePath;

        public RemoteControl(Action<PbMenuStartup> beforeStart = null)
        {
            ConfigProviderTests.Fresh();
            Startup = new PbMenuStartup(Data.Path, Content.Path);
            beforeStart?.Invoke(Startup);
            Startup.Start();
        }

        public TempDir Data { get; } = new TempDir();
        public TempDir Content { get; } = new TempDir();
        public PbMenuStartup Startup { get; }

        /// <summary>
        /// Sends "(PbRemoting,127.0.0.1,command,args…)" to the service.
        /// </summary>
        public void Send(string command, params object[] args)
        {
            var fields = new List<object> { "PbRemoting", IPAddress.Loopback, command };
            fields.AddRange(args);
            SendText("(" + string.Join(",", fields) + ")");
        }

        public void SendText(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            _peer.Send(bytes, bytes.Length, ServiceEndPoint);
        }

        /// <summary>
        /// The next reply on the reply address that passes the filter; null after the timeout.
        /// </summary>
        public string Receive(Func<string, bool> filter, int timeoutMs = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0) return null;
                var receive = _peer.ReceiveAsync();
                if (!receive.Wait(left)) return null;
                var text = Encoding.UTF8.GetString(receive.Result.Buffer);
                if (filter(text)) return text;
            }
        }

        public void Dispose()
        {
            Startup.Dispose();
            LogManager.LogFilePath = _logFilePath;
            _peer.Dispose();
            Data.Dispose();
            Content.Dispose();
        }

        /// <summary>
        /// A TCP listener on loopback that collects what one peer sends until it closes.
        /// </summary>
        public sealed class TcpPeer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public TcpPeer()
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                Accepted = _listener.AcceptTcpClientAsync();
            }

            public int Port { get; }
            public Task<TcpClient> Accepted { get; }

            /// <summary>
            /// Reads until the peer closes or the text read holds the expected part.
            /// </summary>
            public byte[] ReadUntil(string expected, int timeoutMs = 10000)
            {
                if (!Accepted.Wait(timeoutMs)) throw new TimeoutException("no connection");
                var stream = Accepted.Result.GetStream();
                stream.ReadTimeout = timeoutMs;
                var received = new MemoryStream();
                var buffer = new byte[8192];
                int read;
                while (!Encoding.ASCII.GetString(received.ToArray()).Contains(expected) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    received.Write(buffer, 0, read);
                }
                return received.ToArray();
            }

            public void Dispose()
            {
                if (Accepted.Status == TaskStatus.RanToCompletion) Accepted.Result.Dispose();
                _listener.Stop();
            }
        }
    }
}
