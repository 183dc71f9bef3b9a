/*
 * Encodes and decodes a fixed 14-byte echo request: a 2-byte message type, a 4-byte session ID, a
 * 4-byte sequence number, a 2-byte requested response length and a 2-byte requested response
 * count, each big-endian. ToArray and LoadFromArray use the same field order, so the bytes one
 * instance writes load back into another unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
	public class EchoRequest:MessageCodec
	{
		private ushort _messageType;
		private uint _sessionID;
		private uint _sequenceNumber;
		private ushort _requestResponseLength;
		private ushort _requestResponseCount;
		
		public EchoRequest()
		{
		}
		public EchoRequest(uint sequenceNumber, uint sessionID, ushort requestResponsePacketLength, ushort requestResponsePacketCount)
		{
			// Only this constructor sets the message type; the parameterless one leaves every
			// field zero until LoadFromArray fills it.
			MessageType = MessageEnums.EchoRequestMessageType;
			SessionID = sessionID;
			SequenceNumber = sequenceNumber;
			RequestResponseLength = requestResponsePacketLength;
			RequestResponseCount = requestResponsePacketCount;
		}
		
		public static UInt16 MessageLength
		{
			get{return 14;}
		}
		
		public UInt16 MessageType
		{
			get{return _messageType;}
			set{_messageType = value;}
		}

		public UInt32 SessionID
		{
			get{return _sessionID;}
			set{_sessionID = value;}
		}
		
		public UInt32 SequenceNumber
		{
			get{return _sequenceNumber;}
			set{_sequenceNumber = value;}
		}
		
		public UInt16 RequestResponseLength
		{
			get{return _requestResponseLength;}
			set{_requestResponseLength = value;}
		}
		
		public UInt16 RequestResponseCount
		{
			get{return _requestResponseCount;}
			set{_requestResponseCount = value;}
		}

		public override byte[] ToArray ()
		{
			 MemoryStream stream = new MemoryStream();
			 
			 BinaryWriter writer = new BinaryWriter(stream);
			 // Each value is cast to the signed type of the same width before the byte swap, which
			 // keeps its bit pattern. A message type of 0xED00, for example, goes out as the bytes
			 // ED 00.
			 writer.Write(IPAddress.HostToNetworkOrder((Int16)MessageType));
			 writer.Write(IPAddress.HostToNetworkOrder((Int32)SessionID));
			 writer.Write(IPAddress.HostToNetworkOrder((Int32)SequenceNumber));
			 writer.Write(IPAddress.HostToNetworkOrder((Int16)RequestResponseLength));
			 writer.Write(IPAddress.HostToNetworkOrder((Int16)RequestResponseCount));
			 
			 writer.Flush();
			 writer.Close();
			 
			 // MemoryStream.ToArray still returns the written bytes after the writer has closed
			 // the stream.
			 return stream.ToArray();
		}

		public override void LoadFromArray (byte[] array)
		{
			// Bytes past the first 14 are ignored, so a longer padded buffer also loads.
			if(array.Length < MessageLength)
			{
				throw new ApplicationException("error in LoadFromArray() buffer too small");
			}
			
			MemoryStream stream = new MemoryStream(array);
			BinaryReader reader = new BinaryReader(stream);
			
			MessageType = (UInt16)IPAddress.NetworkToHostOrder(reader.ReadInt16());
			SessionID = (UInt32)IPAddress.NetworkToHostOrder(reader.ReadInt32());
			SequenceNumber = (UInt32)IPAddress.NetworkToHostOrder(reader.ReadInt32());
			RequestResponseLength = (UInt16)IPAddress.NetworkToHostOrder(reader.ReadInt16());
			RequestResponseCount = (UInt16)IPAddress.NetworkToHostOrder(reader.ReadInt16());
		}
	}
}
