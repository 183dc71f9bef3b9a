using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Net.Sockets;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// A simple utility to test end to end connectivity using UDP
    /// This test client wil send a UDP packet to the specified host and port and wait a number of intervals to
    /// receive a UDP packet response.
    /// </summary>
    public class UDPConnectionTest : UDPServer
    {

        /// <summary>
        /// The test never verifies that the remote host answers the "ping" itself. It only counts
        /// packets arriving on the local port.
        /// </summary>
        private readonly string _remoteHostName;
        private readonly int _remotePort;
        private int _packetsSent;
        private int _packetsReceived;

        private UDPPacketBuffer _sendBuffer;

        /// <summary>
        /// Create a UDP connection test to test network connectivity to a remote host.
        /// </summary>
        /// <param name="localPort">The local UDP port number</param>
        /// <param name="remoteHostname">The remote host address</param>
        /// <param name="remotePort">The remote host UDP port number</param>
        /// <param name="networkIP">The network IP address for the service (typically IPV4 address or IPAddress.Any for the default)</param>
        public UDPConnectionTest(int localPort, string remoteHostname, int remotePort, IPAddress networkIP)
            : base(localPort)
        {
            networkIPAddress = networkIP; 
            _remoteHostName = remoteHostname;
            _remotePort = remotePort;
        }

        /// <summary>
        /// This is called when a packet is sent
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="bytesSent"></param>
        protected override void PacketSent(UDPPacketBuffer buffer, int bytesSent)
        {
            // Send and receive callbacks update the counters under the same lock on this that
            // StartTest takes to read _packetsReceived.
            lock (this)
            {
                _packetsSent++;
            }
        }

        /// <summary>
        /// This is called when a packet is received
        /// </summary>
        /// <param name="buffer"></param>
        protected override void PacketReceived(UDPPacketBuffer buffer)
        {
            lock (this)
            {
                _packetsReceived++;
            }
        }

        /// <summary>
        /// Try to send a packet and receive a response
        /// </summary>
        /// <param name="numPackets">The maximum number of packets to try</param>
        /// <param name="interval">The interval between each packet</param>
        /// <returns>True if a response was received</returns>
        public bool StartTest(int numPackets, int interval)
        {
            try
            {
                Start();

                // resolve the remote host to an IPAddress
                IPAddress remoteHostAddress = null;
                IPHostEntry hostEntry = Dns.GetHostEntry(_remoteHostName);
                foreach (IPAddress address in hostEntry.AddressList)
                {
                    // Only an address of the same family as networkIPAddress is used, and the
                    // first match wins. If none matches, remoteHostAddress stays null and the
                    // IPEndPoint constructor throws ArgumentNullException, which the
                    // SocketException handler does not wrap.
                    if (address.AddressFamily == networkIPAddress.AddressFamily)
                    {
                        remoteHostAddress = address;
                        break;
                    }
                }

                // create the remote end point
                IPEndPoint remoteEndPoint = new IPEndPoint(remoteHostAddress, _remotePort);

                // create the packet buffer
                _sendBuffer = new UDPPacketBuffer(networkIPAddress.AddressFamily);
                _sendBuffer.RemoteEndPoint = remoteEndPoint;

                // create the send message
                ASCIIEncoding encoding = new ASCIIEncoding();
                string greeting = "ping";
                // For ASCII, the character count equals the byte count, so 4 bytes are copied and
                // sent.
                Array.Copy(encoding.GetBytes(greeting), _sendBuffer.Data, greeting.Length);
                _sendBuffer.DataLength = greeting.Length;

                for (int i = 0; i < numPackets; i++)
                {
                    // The same buffer and payload are sent on every attempt.
                    AsyncBeginSend(_sendBuffer);

                    // The worst case takes about numPackets × interval ms, e.g. 5 × 1000 gives
                    // roughly 5 s before returning false.
                    Thread.Sleep(interval);

                    lock (this)
                    {
                        // Any packet received since Start counts as success. Its content and
                        // sender are not checked.
                        if (_packetsReceived > 0)
                        {
                            // Success!
                            return true;
                        }
                    }
                }

                // we timed out here
                return false;
            }
            catch (SocketException se)
            {
                // Dns.GetHostEntry reports lookup failures as SocketException, so those surface
                // here as ApplicationException with the original as inner exception.
                throw new ApplicationException("Socket Error\r\n" + se.Message, se);
            }
        }




    }
}
