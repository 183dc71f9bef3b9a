using System;
using System.Net;
using System.Net.Sockets;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// Asynchronous UDP endpoint that the echo clients and the echo server derive from. It binds to
    /// the local port (0 lets the system pick), keeps receiving until stopped, and hands every
    /// received and every sent packet to the overridable handlers.
    /// </summary>
    public abstract class UDPServer
    {
        protected IPAddress networkIPAddress = IPAddress.Any;
        protected bool bindToInterface;

        private readonly int _localPort;
        private Socket _socket;
        private volatile bool _running;

        protected UDPServer(int localPort)
        {
            _localPort = localPort;
        }

        public virtual void Start()
        {
            AddressFamily family = networkIPAddress.AddressFamily;
            IPAddress anyAddress = family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;

            _socket = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(new IPEndPoint(bindToInterface ? networkIPAddress : anyAddress, _localPort));
            _running = true;
            AsyncBeginReceive();
        }

        public virtual void Stop()
        {
            _running = false;
            _socket.Close();
        }

        private void AsyncBeginReceive()
        {
            UDPPacketBuffer buffer = new UDPPacketBuffer(networkIPAddress.AddressFamily);
            try
            {
                _socket.BeginReceiveFrom(buffer.Data, 0, UDPPacketBuffer.BUFFER_SIZE, SocketFlags.None, ref buffer.RemoteEndPoint, AsyncEndReceive, buffer);
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
        }

        private void AsyncEndReceive(IAsyncResult iar)
        {
            UDPPacketBuffer buffer = (UDPPacketBuffer)iar.AsyncState;
            bool received = false;
            try
            {
                buffer.DataLength = _socket.EndReceiveFrom(iar, ref buffer.RemoteEndPoint);
                received = true;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                // an ICMP error for an earlier send (e.g. port unreachable): keep receiving
            }

            if (!_running)
                return;

            // handled before the next receive starts, so packets are handled in arrival order
            try
            {
                if (received)
                    PacketReceived(buffer);
            }
            finally
            {
                AsyncBeginReceive();
            }
        }

        public void AsyncBeginSend(UDPPacketBuffer buffer)
        {
            _socket.BeginSendTo(buffer.Data, 0, buffer.DataLength, SocketFlags.None, buffer.RemoteEndPoint, AsyncEndSend, buffer);
        }

        private void AsyncEndSend(IAsyncResult iar)
        {
            UDPPacketBuffer buffer = (UDPPacketBuffer)iar.AsyncState;
            int bytesSent;
            try
            {
                bytesSent = _socket.EndSendTo(iar);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
                return;
            }
            PacketSent(buffer, bytesSent);
        }

        protected abstract void PacketReceived(UDPPacketBuffer buffer);

        protected abstract void PacketSent(UDPPacketBuffer buffer, int bytesSent);
    }
}
