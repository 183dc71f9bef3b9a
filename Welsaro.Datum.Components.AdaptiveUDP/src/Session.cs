/*
 * Tracks traffic for one session: byte and packet counts, throughput from two
 * DataTransferStatistics instances fed with stopwatch seconds, and the wall-clock time of the last
 * activity. Each SentData or ReceivedData call refreshes LastTime, and Expired turns true after
 * more than ten idle seconds. Construction and Dispose write begin and end trace lines.
 */
using System.Diagnostics;
using System;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
	public class Session:IDisposable
	{
		private const int _sessionTimeoutSecs = 10;
			
		//session properties
		public DateTime StartTime;
		public DateTime LastTime;
		public SessionKey SessionKey;
		
		//downstream data
		private DataTransferStatistics _receivedData;
		private DataTransferStatistics	_sentData;
		private int _packetsReceived;
		private int _packetsSent;
		
		private readonly Stopwatch _sw = new Stopwatch();
		
		public uint ReceivingThroughput
		{
			// Scales the kbps figure by 1000 and truncates it, so 2.5 becomes 2500.
			get { return (uint)(1000 * _receivedData.CurrentThroughput_kbps(5));}
		}
		
		public uint SendingThroughput
		{
			get { return (uint)(1000 * _sentData.CurrentThroughput_kbps(5));}
		}
		
		public uint ReceivedBytes
		{
			get { return (uint)_receivedData.TotalBytes;}
		}
		
		public uint SentBytes
		{
			get { return (uint)_sentData.TotalBytes;}
		}
		
		public uint ReceivedPackets
		{
			get { return (uint)_packetsReceived;}
		}
		
		public uint SentPackets
		{
			get { return (uint)_packetsSent;}
		}
		
		public uint ElapsedMilliSeconds
		{
			get { return (uint)_sw.ElapsedMilliseconds; }
		}
		
		public bool Expired
		{
			// Idle time uses DateTime.Now, not the stopwatch, so changes to the system clock
			// affect expiry.
			get{return (DateTime.Now - LastTime).TotalSeconds > _sessionTimeoutSecs;}
		}
		
		public Session (SessionKey sk)
		{
			_receivedData = new DataTransferStatistics(3600);
			_sentData = new DataTransferStatistics(3600);
			
			StartTime = DateTime.Now;
			LastTime = DateTime.Now;
			
			_sw.Reset();
			_sw.Start();
			
			SessionKey = sk;
			Trace2.WriteLine(String.Format("BEGIN_SESSION,{0}",SessionKey));
		}
		
		public void Dispose()
		{
			// Dispose writes this trace line and releases nothing.
			Trace2.WriteLine(String.Format("END_SESSION,{0},RxBytes={1},RxTput={2:.00}", SessionKey,_receivedData.TotalBytes,_receivedData.MeanThroughput_kbps()));
		}
		
		public void SentData(UDPPacketBuffer pb)
		{
			LastTime = DateTime.Now;
			_sentData.AddRecord(_sw.Elapsed.TotalSeconds,pb.DataLength);
			_packetsSent++;
		}
		
		public void ReceivedData(UDPPacketBuffer pb)
		{
			LastTime = DateTime.Now;
			_receivedData.AddRecord(_sw.Elapsed.TotalSeconds,pb.DataLength);
			_packetsReceived++;
		}
	}
}
