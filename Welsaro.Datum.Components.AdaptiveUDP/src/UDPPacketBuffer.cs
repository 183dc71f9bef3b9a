using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// A packet buffer encapsulates the data array and per/packet information
    /// </summary>
    public class UDPPacketBuffer
    {
        /// <summary>
        /// This caps both the copied message and the padded length in
        /// MessageCodec.CopyToPacketBuffer.
        /// </summary>
        public const int BUFFER_SIZE = 4096;    // maximum size of a packet
        public byte[] Data;
        public int DataLength;
        public EndPoint RemoteEndPoint;
        
        /// <summary>
        /// constructor
        /// </summary>
        public UDPPacketBuffer(AddressFamily addressFamily)
        {                                    
            // The remote end point starts as the wildcard address with port 0 for the family.
            // Senders replace it with the real destination.
            Data = new byte[BUFFER_SIZE];
            if (addressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            else
                RemoteEndPoint = new IPEndPoint(IPAddress.IPv6Any,0);                
        }
    }
}
