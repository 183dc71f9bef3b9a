using System;
using System.Linq;
using System.Net;
using System.IO;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// This abstract class provides methods for converting
    /// a message to and from a byte array and for loading the message into a UDPPacketBuffer
    /// </summary>
    public abstract class MessageCodec
    {
        /// <summary>
        /// Convert the Message to a byte array.
        /// </summary>
        /// <returns>A byte array representing the message</returns>
        public abstract byte[] ToArray();

        /// <summary>
        /// Load the Message object from a byte array.
        /// </summary>
        /// <param name="array">The array containing the encoded message</param>
        public abstract void LoadFromArray(byte[] array);

        /// <summary>
        /// Copy this message into a UDPPacketBuffer's Data array and setup the size
        /// </summary>
        /// <param name="pb">The UDPPacketBuffer object</param>
        public void CopyToPacketBuffer(UDPPacketBuffer pb)
        {
            // A message longer than BUFFER_SIZE (4096) is cut to 4096 bytes without any error.
            byte[] arrayData = ToArray();
            int copyCount = Math.Min(arrayData.Length, UDPPacketBuffer.BUFFER_SIZE);            
            Array.Copy(arrayData, pb.Data, copyCount);
            pb.DataLength = copyCount;            
        }


        /// <summary>
        /// Copy this message into a UDPPacketBuffer's Data array and setup the size (padding to a specific packet length)
        /// </summary>
        /// <param name="pb">The UDPPacketBuffer object</param>
        /// <param name="padToLength">The size of packet to generate</param>
        public void CopyToPacketBuffer(UDPPacketBuffer pb, int padToLength)
        {
            byte[] arrayData = ToArray();
            int copyCount = Math.Min(arrayData.Length, UDPPacketBuffer.BUFFER_SIZE);
            Array.Copy(arrayData, pb.Data, copyCount);
            // The length is at least the encoded size and at most 4096. For a 38-byte message: pad
            // 1000 gives 1000, pad 10 gives 38, pad 5000 gives 4096. Padding bytes are whatever
            // Data already holds: zero in a fresh buffer, earlier contents in a reused one.
            pb.DataLength = Math.Max(Math.Min(padToLength, UDPPacketBuffer.BUFFER_SIZE), copyCount);
                        
        }

        /// <summary>
        /// Load this Message with the correct information from a UDPPacketBuffer
        /// </summary>
        /// <param name="pb">The UDPPacketBuffer object</param>
        public void CopyFromPacketBuffer(UDPPacketBuffer pb)
        {            
            // The whole 4096-byte Data array is passed, not DataLength bytes. So LoadFromArray's
            // length check sees the array size, and it reads only the leading fields.
            LoadFromArray(pb.Data);
        }


    }

    /// <summary>
    /// This message type is sent in UDP responses to echo requests
    /// and conveys useful performance information about the RX and TX data rates
    /// recorded at the echo response server.
    /// </summary>
    public class EchoResponse : MessageCodec
    {
        private UInt16 _messageType;    // client and server must agree upon this
        private UInt32 _sessionID;   // client generated...timestamp is a good candidate
        private UInt32 _sequenceNumber;    // last received sequence number + some offset
        private UInt32 _receivingThroughput;  // in Kbps 
        private UInt32 _sendingThroughput;    // in Kbps
        private UInt32 _receivedBytes; // # bytes since session start
        private UInt32 _sentBytes; // # bytes since session start
        private UInt32 _receivedPackets; // # packets received since session start
        private UInt32 _sentPackets; // # packets sent since session start
        private UInt32 _elapsedMilliSeconds; // # milliseconds since session start

        /// <summary>
        /// Constructor used by LoadFromArray()
        /// </summary>
        public EchoResponse()
        {
            // nothing here
        }

        /// <summary>
        /// The length of the messages in bytes
        /// </summary>
        public static UInt16 MessageLength {
            // The value is 2 (MessageType) + 9 × 4 (UInt32 fields) = 38. It must change with any
            // field added to ToArray or LoadFromArray.
            get { return 38; } 
        }


        public UInt16 MessageType {
            get { return _messageType; }
            set { _messageType = value; }
        }

        public UInt32  SessionID {
            get { return _sessionID; }
            set { _sessionID = value; }
        }
        public UInt32 SequenceNumber {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }
        public UInt32 ReceivingThroughput {
            get { return _receivingThroughput; }
            set { _receivingThroughput = value; }
        }
        public UInt32 SendingThroughput {
            get { return _sendingThroughput; }
            set { _sendingThroughput = value; }
        }
        public UInt32 ReceivedBytes {
            get { return _receivedBytes; }
            set { _receivedBytes = value; }
        }
        public UInt32 SentBytes {
            get { return _sentBytes; }
            set { _sentBytes = value; }
        }        
        public UInt32 ReceivedPackets {
            get { return _receivedPackets; }
            set { _receivedPackets = value; }
        }            
        public UInt32 SentPackets {
            get { return _sentPackets; }
            set { _sentPackets = value; }
        }
        public UInt32 ElapsedMilliSeconds {
            get { return _elapsedMilliSeconds; }
            set { _elapsedMilliSeconds = value; }
        }
              
 
        /// <summary>
        /// This constructor is used for creating new an Echo Response Message
        /// </summary>
        /// <param name="sessionID"> the session id</param>
        /// <param name="sequenceNumber">the sequence number</param>
        /// <param name="receivingThroughput">the receiving throughput at the echo server</param>
        /// <param name="sendingThroughput">the sending throughput at the echo server</param>
        /// <param name="receivedBytes">total received bytes observed by the echo server</param>
        /// <param name="sentBytes">total sent bytes observed by the echo server</param>
        /// <param name="receivedPackets">total received packets observed by the echo server</param>
        /// <param name="sentPackets">total sent packets observed by the echo server</param>
        /// <param name="elapsedMilliseconds">total number of milliseconds since the echo server started</param>
        public EchoResponse(UInt32 sessionID,
            UInt32 sequenceNumber,
            UInt32 receivingThroughput,
            UInt32 sendingThroughput,
            UInt32 receivedBytes,
            UInt32 sentBytes,
            UInt32 receivedPackets,
            UInt32 sentPackets,
            UInt32 elapsedMilliseconds
           )
        {
            // MessageType is set only here. An instance from the parameterless constructor holds 0
            // until LoadFromArray fills it.
            MessageType = MessageEnums.EchoResponseMessageType;
            SessionID = sessionID;
            SequenceNumber = sequenceNumber;
            ReceivingThroughput = receivingThroughput;
            SendingThroughput = sendingThroughput;
            ReceivedBytes = receivedBytes;
            SentBytes = sentBytes;
            ReceivedPackets = receivedPackets;
            SentPackets = sentPackets;
            ElapsedMilliSeconds = elapsedMilliseconds;
        }


        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);


            // Fields are written big-endian in this fixed order. The casts to signed types pick
            // the HostToNetworkOrder overloads and keep the bit pattern in an unchecked context,
            // so UInt32 values above Int32.MaxValue round-trip.
            bw.Write(IPAddress.HostToNetworkOrder((Int16)MessageType));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)SessionID));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)SequenceNumber));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)ReceivingThroughput));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)SendingThroughput));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)ReceivedBytes));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)SentBytes));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)ReceivedPackets));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)SentPackets));
            bw.Write(IPAddress.HostToNetworkOrder((Int32)ElapsedMilliSeconds));
            bw.Flush();
            // Closing the writer also closes ms, but MemoryStream.ToArray still returns the
            // contents after close.
            bw.Close();
            
            return ms.ToArray();
        }

        public override void LoadFromArray(byte[] array)
        {
            // Fewer than 38 bytes throws. Extra trailing bytes, such as padding, are ignored.
            if (array.Length < MessageLength)
                throw new ApplicationException("error in LoadFromArray() buffer too small");
            
            MemoryStream ms = new MemoryStream(array);
            BinaryReader br = new BinaryReader(ms);
            // The read order must mirror the write order in ToArray exactly. The casts back to
            // unsigned restore the original bit pattern.
            MessageType = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            SessionID = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            SequenceNumber = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            ReceivingThroughput = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            SendingThroughput = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32()); 
            ReceivedBytes = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            SentBytes = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            ReceivedPackets = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            SentPackets = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
            ElapsedMilliSeconds = (UInt32)IPAddress.NetworkToHostOrder(br.ReadInt32());
        }

    }

}
