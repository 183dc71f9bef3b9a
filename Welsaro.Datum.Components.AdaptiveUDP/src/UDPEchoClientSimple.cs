using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// A simple Echo Client
    /// </summary>
    public class UDPEchoClientSimple : UDPServer
    {
        private readonly string _remoteHostName;
        private readonly int _remotePort;
        private readonly int _ulPacketSize;
        private readonly int _dlPacketSize;
        private readonly int _packetInterval;
        private readonly UInt32 _sessionID;
        private UInt32 _nextSequenceNumber;

        private readonly IPEndPoint _server;
        private int _packetsRX;
        private int _maxInFlightPackets = 1;
        private int _packetsTX;
        private bool _stopped;
        /// <summary>
        /// Each request advances the sequence number by this amount, and InFlightPackets divides by
        /// it to count requests.
        /// </summary>
        private uint _dl2ul = 1;
        
        private EchoResponse _messageDecoderRX = new EchoResponse();                       
        private readonly Stopwatch _sw = new Stopwatch();
        private uint _lastRXSequenceNumber;
        /// <summary>
        /// Only 10 s of receive history is kept, so RxThroughput windows longer than that divide
        /// the retained bytes by the full window.
        /// </summary>
        DataTransferStatistics _rxStats = new DataTransferStatistics(10);

        public int PacketsRX
        {
            get { return _packetsRX; }
        }
        public int PacketsTX
        {
            get { return _packetsTX; }
        }

        public bool Stopped
        {
            get { return _stopped; }
            set { _stopped = value; }
        }

        public int MaxInFlightPackets
        {
            get { return _maxInFlightPackets; }
            set { _maxInFlightPackets = value; }
        }
        public UInt32 InFlightPackets
        {
            // This counts outstanding requests. For example, next 21, last received 11 and dl2ul 2
            // give 5. The subtraction is unsigned, so it wraps if the last received number exceeds
            // the next one. A dl2ul of 0 throws DivideByZeroException.
            get { return (_nextSequenceNumber - _lastRXSequenceNumber)/_dl2ul; }
        }
        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="localPort"> the local UDP port to bind to</param>
        /// <param name="networkIP">the network IP to bind to</param>
        /// <param name="remoteHostname">the remote host to send echo requests to</param>
        /// <param name="remotePort">the remote host's UDP port</param>
        /// <param name="ulPacketSize">the size of echo request packets including padding</param>
        /// <param name="dlPacketSize">the packet size for the echo response packets</param>
        /// <param name="packetInterval">the packet interval (in ms)</param>
        /// <param name="maxInFlightPackets">the maximum number of packets outstanding</param>
        /// <param name="dl2ul">the ratio of down link to up link packets</param>
        public UDPEchoClientSimple(int localPort, string networkIP, string remoteHostname, int remotePort, int ulPacketSize, int dlPacketSize, int packetInterval, int maxInFlightPackets, UInt32 dl2ul)
            : base(localPort)
        {

            // setup the IP address for binding
            if (networkIP != null)
                networkIPAddress = IPAddress.Parse(networkIP);
            else
                networkIPAddress = IPAddress.Any;

            // save away the parameters
            _remoteHostName = remoteHostname;
            _remotePort = remotePort;
            _ulPacketSize = ulPacketSize;
            _dlPacketSize = dlPacketSize;
            _packetInterval = packetInterval;
            _maxInFlightPackets = maxInFlightPackets;
            _dl2ul = dl2ul;
            
            // save away the packet interval
            _packetInterval = packetInterval;                        

            // setup the session ID to something random               
            Random rnd = new Random(DateTime.Now.Millisecond);
            _sessionID = (UInt32)rnd.Next(); // a less than perfect way to get a random number
            
            // start sequence numbers at 1 as zero is reserved
            _nextSequenceNumber = 1;

            // get the remote host
            IPAddress remoteHostAddress = GetIPAddressForRemoteHost();
            // The host is resolved once, here. Lookup failures throw from the constructor. A host
            // with no IPv4 address leaves a null address, which makes the IPEndPoint constructor
            // throw ArgumentNullException.
            _server = new IPEndPoint(remoteHostAddress, _remotePort);
        }


        /// <summary>
        /// Helper routine to look up a remote host by IP address or a DNS hostname
        /// </summary>
        /// <returns></returns>
        private IPAddress GetIPAddressForRemoteHost()
        {   
            IPAddress remoteHostAddress = null;

            try
            {
                // A literal address of either family is used as given. Only names that fail to
                // parse go to DNS, where only IPv4 results are taken.
                remoteHostAddress = IPAddress.Parse(_remoteHostName);
            }
            catch (FormatException)
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(_remoteHostName);
                foreach (IPAddress address in hostEntry.AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        remoteHostAddress = address;
                        break;
                    }
                }
            }

            return remoteHostAddress;
        }




        protected override void PacketReceived(UDPPacketBuffer buffer)
        {
            lock (this)
            {
                _packetsRX++;
                // The decoder is shared across callbacks, and the lock serializes its use along
                // with the counters.
                _messageDecoderRX.CopyFromPacketBuffer(buffer);
                // The last number received is taken as-is, not as a maximum. A late, older
                // response lowers it and raises InFlightPackets.
                _lastRXSequenceNumber = _messageDecoderRX.SequenceNumber;
                // Records are timestamped by _sw, which Run resets, so the throughput windows are
                // relative to the start of Run.
                _rxStats.AddRecord(_sw.Elapsed.TotalSeconds, buffer.DataLength);
            }
        }

        protected override void PacketSent(UDPPacketBuffer buffer, int bytesSent)
        {
            // Send completions can run at the same time, so the counter is incremented atomically.
            Interlocked.Increment(ref _packetsTX);
        }

        /// <summary>
        /// Send an Echo Request Message.
        /// </summary>
        /// <param name="numResponsePackets">The number of response packets corresponding to this request</param>
        public void SendNextPacket(UInt32 numResponsePackets)
        {
            // Sizes and counts above 65535 are truncated by the ushort casts.
            EchoRequest echoRequest = new EchoRequest(_nextSequenceNumber, _sessionID, (ushort)_dlPacketSize, (ushort)numResponsePackets);
            echoRequest.SequenceNumber = _nextSequenceNumber;

            // ask the server to return a defined number of bytes
            // use the device's client RX data packet size for instance
            echoRequest.RequestResponseLength = (ushort)_dlPacketSize;

            UDPPacketBuffer pbuffer = new UDPPacketBuffer(networkIPAddress.AddressFamily);
            pbuffer.RemoteEndPoint = _server;

            // load the server's information
            // copy this into a packet buffer.  
            // pad the message to the client's transmit packet size
            // this causes it to look like a real data packet
            echoRequest.CopyToPacketBuffer(pbuffer, _ulPacketSize);

            AsyncBeginSend(pbuffer);

            // For example, sequence 1 with dl2ul 3 makes the next request 4, reserving one number
            // per expected response.
            _nextSequenceNumber += numResponsePackets;
        }

        public void Run()
        {
            // The stopwatch restarts before the server starts, so receive timestamps begin near
            // zero.
            _sw.Reset();
            _sw.Start();
            Start();
            while (!_stopped)
            {                                
                int inFlightPackets = (int)InFlightPackets;

                // we want to remain one packet under the MaxInFlightPackets
                int numPacketsToSend = (1+_maxInFlightPackets-inFlightPackets)/2;
                if (numPacketsToSend > 0)
                {
                    for (int i = 0; i < numPacketsToSend; i++)
                    {
                        SendNextPacket(_dl2ul);
                    }
                }
                // This sleep sets the pacing, and Stopped is only observed once per interval.
                Thread.Sleep(_packetInterval);                            
            }
            
            Stop();
        }

        /// <summary>
        /// The window is in seconds.
        /// </summary>
        public double RxThroughput(double window)
        {
            return _rxStats.CurrentThroughput_kbps(window);
        }
    }
}
