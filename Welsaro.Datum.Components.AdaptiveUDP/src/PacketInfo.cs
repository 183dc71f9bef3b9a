/*
 * Holds one tracked sequence number's state and the times at which it was queued, sent and
 * received. SetState is the only way to change the state, and it records the timestamp that fits
 * the new state.
 */
namespace Welsaro.Datum.Components.AdaptiveUDP
{
	public class PacketInfo
	{
		public enum PacketInfoState
		{
			None = 0,
			Queued = 1,
			Sent = 2,
			Received = 3,
			Missing = 4,
			ExpectingQueued = 5,
			ExpectingSent = 6
		}
		
		private uint _sequenceNumber;
		private PacketInfoState _state;
		private long _queuedTime = 0;
		private long _sentTime = 0;
		private long _receivedTime = 0;
		private bool _outOfOrder;
		
		public PacketInfoState State {get{return _state;}}
		public long QueuedTime {get{return _queuedTime;}}
		public long SentTime {get{return _sentTime;}}
		public long ReceivedTime {get{return _receivedTime;}}
		public bool OutOfOrder {get {return _outOfOrder;} set{_outOfOrder = value;}}
		
		public uint SequenceNumber
		{
			get{return _sequenceNumber;}
			set{_sequenceNumber = value;}
		}
		
		public void SetState(PacketInfoState newState, long timestamp)
		{
			// None is rejected, so a PacketInfo whose State is None has never had SetState called.
			if(newState == PacketInfoState.None)
			{
				throw new System.Exception("PacketInfoState has invalid value:None");	
			}
			_state = newState;
			switch(State)
			{
			case PacketInfoState.Received:
				_receivedTime = timestamp;
				
				// A zero sent time means no send was recorded, so the queued time stands in and
				// later received-minus-sent spans cover the whole trip. Missing records no time at
				// all.
				if(_sentTime == 0)
				{
					_sentTime = _queuedTime;	
				}
				
				break;
			case PacketInfoState.Sent:
				_sentTime = timestamp;
				break;
			case PacketInfoState.Queued:
				_queuedTime = timestamp;
				break;
			case PacketInfoState.ExpectingQueued:
				_queuedTime = timestamp;
				break;
			case PacketInfoState.ExpectingSent:
				_sentTime = timestamp;
				break;
			}
		}
	}
}
