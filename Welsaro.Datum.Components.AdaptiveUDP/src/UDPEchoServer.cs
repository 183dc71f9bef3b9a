using System;
using System.Net;
using System.Threading;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// The serving side of the echo protocol. An EchoRequest is counted on its Session and answered
    /// with RequestResponseCount EchoResponses carrying the session's figures; any other packet
    /// (the connection test's "ping") is echoed back as it came. Idle sessions are removed while
    /// the server runs.
    /// </summary>
    public class UDPEchoServer : UDPServer
    {
        private const int SessionSweepIntervalMs = 1000;

        private readonly SessionTracker _sessionTracker = new SessionTracker();
        private Timer _sessionSweepTimer;

        /// <param name="localPort">the UDP port to serve on</param>
        /// <param name="networkIP">the local address to bind to, or null for any address</param>
        public UDPEchoServer(int localPort, IPAddress networkIP) : base(localPort)
        {
            bindToInterface = networkIP != null;
            networkIPAddress = networkIP ?? IPAddress.Any;
        }

        public override void Start()
        {
            base.Start();
            _sessionSweepTimer = new Timer(state => _sessionTracker.RemoveOldSessions(), null, SessionSweepIntervalMs, SessionSweepIntervalMs);
        }

        public override void Stop()
        {
            _sessionSweepTimer.Dispose();
            base.Stop();
        }

        protected override void PacketReceived(UDPPacketBuffer buffer)
        {
            EchoRequest request = new EchoRequest();
            if (buffer.DataLength >= EchoRequest.MessageLength)
                request.CopyFromPacketBuffer(buffer);

            if (request.MessageType != MessageEnums.EchoRequestMessageType)
            {
                AsyncBeginSend(buffer);
                return;
            }

            Session session = _sessionTracker.GetSession(buffer.RemoteEndPoint, request.SessionID);
            lock (session)
            {
                session.ReceivedData(buffer);
                for (uint i = 0; i < request.RequestResponseCount; i++)
                {
                    EchoResponse response = new EchoResponse(request.SessionID, request.SequenceNumber + i,
                        session.ReceivingThroughput, session.SendingThroughput, session.ReceivedBytes, session.SentBytes,
                        session.ReceivedPackets, session.SentPackets, session.ElapsedMilliSeconds);

                    UDPPacketBuffer responseBuffer = new UDPPacketBuffer(networkIPAddress.AddressFamily);
                    responseBuffer.RemoteEndPoint = buffer.RemoteEndPoint;
                    response.CopyToPacketBuffer(responseBuffer, request.RequestResponseLength);
                    session.SentData(responseBuffer);
                    AsyncBeginSend(responseBuffer);
                }
            }
        }

        protected override void PacketSent(UDPPacketBuffer buffer, int bytesSent)
        {
        }
    }
}
