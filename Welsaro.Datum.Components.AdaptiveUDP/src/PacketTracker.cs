/*
 * Keeps a fixed-size ring of PacketInfo entries, one per sequence number, and turns it into loss,
 * ordering and timing statistics. The queue methods create an entry in slot sequenceNumber mod
 * capacity. Sent and received calls go through Update, which changes an entry only while its slot
 * still holds that sequence number. Each receive marks lower-numbered outstanding entries missing
 * and adds a timing to a histogram. CalculateStats covers only numbers still in the ring, while
 * the running totals count every call.
 */
using System.Collections.Generic;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
	public class PacketTrackerStats
	{
		/// <summary>
		/// Lowest values start at uint.MaxValue and highest values at 0, so the first matching
		/// entry replaces both; with no entry in a state, the pair keeps those starting values.
		/// </summary>
		public uint LowestPacketQueued = uint.MaxValue;
		public uint HighestPacketQueued = 0;
		public uint LowestPacketSent = uint.MaxValue;
		public uint HighestPacketSent = 0;
		public uint LowestPacketReceived = uint.MaxValue;
		public uint HighestPacketReceived = 0;
		public int QueuedPacketCount = 0;
		public int SentPacketCount = 0;
		public int ReceivedPacketCount = 0;
		public int DroppedPacketCount = 0;
		public int OutOfOrderPacketCount = 0;
		public float MeanSendTime = 0;
		public float MeanRoundTripTime = 0;
		public float LastSendTime = 0;
		public float LastRoundTripTime = 0;
		public uint TotalPacketsQueued = 0;
		public uint TotalPacketsSent = 0;
		public uint TotalPacketsReceived = 0;
	}
	
	public class PacketTracker
	{
		private PacketInfo[] _packetHistory;
		private uint _highestReceivedSequenceNumber = 0;
		private uint _totalPacketsQueued = 0;
		private uint _totalPacketsSent = 0;
		private uint _totalAdditionalResponsePacketsQueued = 0;
		private uint _totalAdditionalResponsePacketsSent = 0;
		private uint _totalPacketsReceived = 0;

		
		//keys are in milliseconds
		private Dictionary<double, int> _roundTripTimeDictionary = new Dictionary<double, int>();		
		public Dictionary<double, int> RoundTripTimeDictionary
		{
			get
			{
				return _roundTripTimeDictionary;	
			}
		}

		/// <summary>
		/// Only CalculateStats applies this limit, so an outstanding entry becomes missing by
		/// timeout only when stats are calculated.
		/// </summary>
		private int timeoutToReceive = 5000; //time in milliseconds to wait before declaring packets missing
		
		
		/// <summary>
		/// A capacity of 0 would make every index calculation divide by zero.
		/// </summary>
		public PacketTracker(int capacity)
		{
			_packetHistory = new PacketInfo[capacity];
		}
		
		public PacketTracker()
		{
			_packetHistory = new PacketInfo[1000];
		}
		
		private uint IndexForSequenceNumber(uint sequenceNumber)
		{
			// With capacity 200, sequence number 1234 goes to slot 34, the same slot as 34 and
			// 234, so a newer number evicts an older one.
			return sequenceNumber % ((uint)_packetHistory.Length);
		}
		
		public void QueuePacket(uint sequenceNumber, long timestamp)
		{
			_totalPacketsQueued++;
			uint index = IndexForSequenceNumber(sequenceNumber);
			// The slot is replaced even if it held an unfinished entry, and later updates for that
			// older number are then ignored.
			_packetHistory[index] = new PacketInfo();
			_packetHistory[index].SequenceNumber = sequenceNumber;
			_packetHistory[index].SetState(PacketInfo.PacketInfoState.Queued, timestamp);				
		}
		
		/// <summary>
		/// Reserves entries for the extra response packets that one request asks for; they are not
		/// counted in the queued total.
		/// </summary>
		public void QueueAdditionalResponsePacket(uint sequenceNumber, long timestamp)
		{
			uint index = IndexForSequenceNumber(sequenceNumber);
			_packetHistory[index] = new PacketInfo();
			_packetHistory[index].SequenceNumber = sequenceNumber;
			_packetHistory[index].SetState(PacketInfo.PacketInfoState.ExpectingQueued, timestamp);	
			_totalAdditionalResponsePacketsQueued++;
		}
		
		public void SentPacket(uint sequenceNumber, long timestamp)
		{
			_totalPacketsSent++;
			Update(sequenceNumber, PacketInfo.PacketInfoState.Sent,timestamp,false);
		}
		
		public void SentAdditionalResponsePacket(uint sequenceNumber, long timestamp)
		{
			Update(sequenceNumber, PacketInfo.PacketInfoState.ExpectingSent,timestamp,false);
			_totalAdditionalResponsePacketsSent++;
		}
		
		public void ReceivedPacket(uint sequenceNumber, long timestamp)
		{	
			_totalPacketsReceived++;
			// A repeat of the current highest number is not out of order, because the test is
			// strictly less than.
			bool isOutOfOrder = sequenceNumber < _highestReceivedSequenceNumber;
			Update(sequenceNumber, PacketInfo.PacketInfoState.Received, timestamp,isOutOfOrder);
			if(!isOutOfOrder)
			{
				_highestReceivedSequenceNumber = sequenceNumber;
			}
			
			// Mark any packets not yet received, and with a lower sequence number, as missing (permanently)
			foreach(PacketInfo pInfo in _packetHistory)
			{
				if(pInfo != null)
				{
					if(pInfo.State == PacketInfo.PacketInfoState.Sent ||
						pInfo.State == PacketInfo.PacketInfoState.Queued ||
						pInfo.State == PacketInfo.PacketInfoState.ExpectingQueued ||
						pInfo.State == PacketInfo.PacketInfoState.ExpectingSent)
					{
						// This pass visits the whole ring on every receive. A later ReceivedPacket
						// for a number marked missing still passes Update's checks and turns it
						// into Received.
						if(pInfo.SequenceNumber < _highestReceivedSequenceNumber)
						{
							Update(pInfo.SequenceNumber, PacketInfo.PacketInfoState.Missing,timestamp,false);
						}						
					}
				}
			}			
		}
		
		public void Update(uint sequenceNumber, PacketInfo.PacketInfoState newState, long timestamp, bool setOutofOrder)
		{
			PacketInfo info = _packetHistory[IndexForSequenceNumber(sequenceNumber)];
			// An update for a number whose slot has since been overwritten by a newer one is
			// silently ignored, and so is a duplicate of a packet already received.
			if(info != null && info.SequenceNumber == sequenceNumber && info.State != PacketInfo.PacketInfoState.None &&
				!(info.State == PacketInfo.PacketInfoState.Received && newState == PacketInfo.PacketInfoState.Received))
			{
				info.SetState(newState,timestamp);
				// The flag is overwritten on every accepted update, so marking a packet missing
				// clears any earlier out-of-order mark.
				info.OutOfOrder = setOutofOrder;
				
				// Add roundtrip time to dictionary
				if(newState == PacketInfo.PacketInfoState.Received)
				{
					// The time runs from queueing, not sending, so it includes any delay before
					// the send. For example, queued at 555 and received at 666 gives key 111.
					long rtt_ms = info.ReceivedTime - info.QueuedTime;
					int currentInfoCount = 0;
                    if (this._roundTripTimeDictionary.TryGetValue(rtt_ms, out currentInfoCount))
                    {
                        this._roundTripTimeDictionary[rtt_ms] = currentInfoCount + 1;
                    }
                    else
                    {
                        this._roundTripTimeDictionary.Add(rtt_ms, 1);
                    }                    
				}
			}
		}
		
		/// <summary>
		/// Marks timed-out entries missing during the scan, so reading stats changes tracker state.
		/// An entry that times out here is still counted in its old state this time and as dropped
		/// from the next call on. Entries in the two expecting states match no case and appear in
		/// no count.
		/// </summary>
		public PacketTrackerStats CalculateStats(int timestamp)
		{
			PacketTrackerStats retStats = new PacketTrackerStats();
			retStats.TotalPacketsQueued = this._totalPacketsQueued;
			retStats.TotalPacketsSent = this._totalPacketsSent;
			retStats.TotalPacketsReceived = this._totalPacketsReceived;
			
			long cumulativeSendTimes = 0;
			long cumulativeReceiveTimes = 0;
			PacketInfo lastReceivedPacket = null;
			PacketInfo lastSentPacket = null;
			
			foreach(PacketInfo pkt in _packetHistory)
			{
				if(pkt != null)
				{
					switch(pkt.State)
					{					
					case PacketInfo.PacketInfoState.Queued:
						retStats.QueuedPacketCount++;
						
						// Check if it timed out
						if((timestamp - pkt.QueuedTime) > this.timeoutToReceive)
						{
							// Mark it as dropped
							Update(pkt.SequenceNumber, PacketInfo.PacketInfoState.Missing,timestamp,false);
						}	
						if(pkt.SequenceNumber > retStats.HighestPacketQueued) retStats.HighestPacketQueued = pkt.SequenceNumber;
						if(pkt.SequenceNumber < retStats.LowestPacketQueued) retStats.LowestPacketQueued = pkt.SequenceNumber;
						break;
					
					case PacketInfo.PacketInfoState.Sent:
						retStats.SentPacketCount++;
						
						// Check if it timed out
						if((timestamp - pkt.SentTime) > this.timeoutToReceive)
						{
							// Mark it as dropped
							Update(pkt.SequenceNumber, PacketInfo.PacketInfoState.Missing,timestamp,false);
						}
						
						if(pkt.SequenceNumber > retStats.HighestPacketSent)
						{
							retStats.HighestPacketSent = pkt.SequenceNumber;
							lastSentPacket = pkt;
						}
						if(pkt.SequenceNumber < retStats.LowestPacketSent) retStats.LowestPacketSent = pkt.SequenceNumber;
						
						// Store send time statistic
						cumulativeSendTimes += (pkt.SentTime - pkt.QueuedTime);
						break;
					
					case PacketInfo.PacketInfoState.Received:
						retStats.ReceivedPacketCount++;
						
						if(pkt.SequenceNumber > retStats.HighestPacketReceived) 
						{
							retStats.HighestPacketReceived = pkt.SequenceNumber;
							lastReceivedPacket = pkt;
						}
						if(pkt.SequenceNumber < retStats.LowestPacketReceived) retStats.LowestPacketReceived = pkt.SequenceNumber;
						if(pkt.OutOfOrder) retStats.OutOfOrderPacketCount++;
						
						cumulativeReceiveTimes += (pkt.ReceivedTime - pkt.QueuedTime);
						break;
						
					case PacketInfo.PacketInfoState.Missing:
						retStats.DroppedPacketCount++;
						break;
					}
				}
			}
			
			// Calculate RTT stats
			if(retStats.ReceivedPacketCount > 0) 
			{
				// The mean includes queueing time: received spans of 10 and 30 give 20. The last
				// round trip below is measured from the send time of the highest-numbered received
				// packet.
				retStats.MeanRoundTripTime = (float)cumulativeReceiveTimes / retStats.ReceivedPacketCount;
				if(lastReceivedPacket != null)
				{
					retStats.LastRoundTripTime = (float)(lastReceivedPacket.ReceivedTime - lastReceivedPacket.SentTime);	
				}			
			}
			
			// Calculate send stats
			if(retStats.SentPacketCount > 0)
			{
				retStats.MeanSendTime = (float)cumulativeSendTimes/retStats.SentPacketCount;
				if(lastSentPacket != null)
				{
					retStats.LastSendTime = (float)(lastSentPacket.SentTime - lastSentPacket.QueuedTime);
				}
			}
			
			return retStats;
		}
	}
}
