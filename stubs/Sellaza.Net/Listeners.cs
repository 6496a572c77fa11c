// Stand-in for the maker's Sellaza.Net library: the UDP and TCP connect functions.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sellaza.Net
{
    public static class UdpExtension
    {
        /// <summary>
        /// Binds the local endpoint and joins the group when its address is multicast; any other
        /// group address is only the target of sends.
        /// </summary>
        public static Func<CancellationToken, Task<IClientWrapper>> ListenUdpMultiCast(this IPEndPoint localEp, IPEndPoint groupEp)
        {
            return token =>
            {
                var udp = new UdpClient(AddressFamily.InterNetwork);
                try
                {
                    udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udp.Client.Bind(localEp);
                    var bytes = groupEp.Address.GetAddressBytes();
                    if (bytes[0] >= 224 && bytes[0] <= 239)
                    {
                        if (localEp.Address.Equals(IPAddress.Any))
                            udp.JoinMulticastGroup(groupEp.Address);
                        else
                            udp.JoinMulticastGroup(groupEp.Address, localEp.Address);
                    }
                }
                catch
                {
                    udp.Dispose();
                    throw;
                }
                return Task.FromResult<IClientWrapper>(new UdpClientWrapper(udp));
            };
        }

        private class UdpClientWrapper : IClientWrapper
        {
            private readonly UdpClient _udp;

            public UdpClientWrapper(UdpClient udp)
            {
                _udp = udp;
            }

            public async Task<(byte[] Bytes, IPEndPoint RemoteEndPoint)> ReceiveAsync()
            {
                var result = await _udp.ReceiveAsync();
                return (result.Buffer, result.RemoteEndPoint);
            }

            public void Send(byte[] bytes, IPEndPoint remoteEndPoint)
            {
                _udp.Send(bytes, bytes.Length, remoteEndPoint);
            }

            public void Dispose()
            {
                _udp.Dispose();
            }
        }
    }

    public static class TcpExtensions
    {
        /// <summary>
        /// Listens on the local endpoint, accepts one client and reads chunks of at most
        /// maxChunkSize bytes from it.
        /// </summary>
        public static Func<CancellationToken, Task<IClientWrapper>> ListenTcp(IPEndPoint localEp, int maxChunkSize)
        {
            return async token =>
            {
                var listener = new TcpListener(localEp);
                listener.Start();
                try
                {
                    using (token.Register(listener.Stop))
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        return new TcpClientWrapper(client, maxChunkSize);
                    }
                }
                finally
                {
                    listener.Stop();
                }
            };
        }

        private class TcpClientWrapper : IClientWrapper
        {
            private readonly TcpClient _client;
            private readonly byte[] _buffer;

            public TcpClientWrapper(TcpClient client, int maxChunkSize)
            {
                _client = client;
                _buffer = new byte[maxChunkSize];
            }

            public async Task<(byte[] Bytes, IPEndPoint RemoteEndPoint)> ReceiveAsync()
            {
                var read = await _client.GetStream().ReadAsync(_buffer, 0, _buffer.Length);
                if (read == 0) return (null, null);
                var chunk = new byte[read];
                Array.Copy(_buffer, chunk, read);
                return (chunk, (IPEndPoint)_client.Client.RemoteEndPoint);
            }

            public void Send(byte[] bytes, IPEndPoint remoteEndPoint)
            {
                _client.GetStream().Write(bytes, 0, bytes.Length);
            }

            public void Dispose()
            {
                _client.Close();
            }
        }
    }
}
