using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// Test client. It sends EchoRequests that each ask for numResponsePackets replies of
    /// DownPacketSize bytes and tracks every expected reply by sequence number.
    /// </summary>
    public class UDPEchoClient:UDPServer
	{
		//timing
		private readonly Stopwatch _sw = new Stopwatch();

        // hookup decoders
		EchoRequest _messageDecoderTX = new EchoRequest();
		EchoResponse _messageDecoderRX = new EchoResponse();

		//server
		private readonly string _remoteHostName;
		private readonly int _remotePort;
		
		//test
		private uint _sessionID;
		private uint _nextSequenceNumber;		

		//client and server
		IPEndPoint _server;

		//packet tracking
		PacketTracker _packetTracker;		
		private long _lastPacketReceiveTime;
		
		//throughput
		DataTransferStatistics _bufferedStats , _txStats , _rxStats;

		private Dictionary<double, double> ServerThroughputs;

		public UDPEchoClient(int localPort, 
		                     string networkIP,
		                     string remoteHostname, 
		                     int remotePort,
		                     int ulPacketSize,
		                     int dlPacketSize,
		                     int packetInterval,
				             bool bindToInterface) : base(localPort)
		{
			this.bindToInterface = bindToInterface;
			// If the address is invalid, TryParse leaves networkIPAddress null, and later code
			// that reads its AddressFamily would then throw.
			IPAddress.TryParse(networkIP, out networkIPAddress);
             
			SendingEnabled = true;
			this.Running = false;
			_remoteHostName = remoteHostname;
			_remotePort = remotePort;
			
			this.UpPacketSize = ulPacketSize;
			this.DownPacketSize = dlPacketSize;
			this.PacketInterval = packetInterval;

			InitState();			
		}
		
		public UDPEchoClient(int localPort, 
		                     string networkIP,
		                     string remoteHostname, 
		                     int remotePort,
		                     int ulPacketSize,
		                     int dlPacketSize,
		                     int packetInterval) : base(localPort)
		{
			this.bindToInterface = true;
			networkIPAddress = IPAddress.Parse(networkIP);
             
			SendingEnabled = true;
			this.Running = false;
			_remoteHostName = remoteHostname;
			_remotePort = remotePort;
			
			this.UpPacketSize = ulPacketSize;
			this.DownPacketSize = dlPacketSize;
			this.PacketInterval = packetInterval;

			InitState();			
		}
		
		//TEST PARAMETERS
		public bool Running {get;private set;}

		public bool SendingEnabled {get;set;}
		public PacketTrackerStats PacketTrackerStats
		{
	       // The stopwatch milliseconds are truncated to int to match CalculateStats.
	       get{return _packetTracker.CalculateStats((int)_sw.ElapsedMilliseconds);}
		}

		public int PacketInterval {get;set;}
		public double ThroughputStatsSamplingInterval {get;set;} 

		public int ThroughputSetPoint {get;set;}
		public int UpPacketSize {get;set;}
		public int DownPacketSize {get;set;}

		//get data to the server
		public double GetServerRxThroughputForEntireTest ()
		{
			// 125 × ms / 1000 equals bits-to-bytes times seconds, so bytes divided by it gives
			// kbit/s. Integer division makes this zero for less than 8 ms.
			if (125 * this._messageDecoderRX.ElapsedMilliSeconds / 1000 > 0) 
			{
				return Convert.ToDouble (this._messageDecoderRX.ReceivedBytes / (125 * this._messageDecoderRX.ElapsedMilliSeconds / 1000));
			}
			
			// Else
			return 0.0;             
		}
				
		
		
		//get meanthroughput for entire test
		public double GetMeanRxThroughput_kbps ()
		{
			// A window as long as the elapsed time gives the mean since InitState.
			return this.RxThroughput (this._sw.ElapsedMilliseconds / 1000.0);
		}

		public double TxThroughput(double window)
		{
			return this._txStats.CurrentThroughput_kbps(window);
		}

		public double RxThroughput(double window)
		{
			return this._rxStats.CurrentThroughput_kbps(window);
		}
		
		//throughput measures from the server
		public double ServerRxThroughput
		{
			get{return _messageDecoderRX.ReceivingThroughput;}
		}
		
		public double ServerTxThroughput
		{
			get{return _messageDecoderRX.SendingThroughput;}
		}
		
		public uint ServerReceivedBytes
		{
			get{return _messageDecoderRX.ReceivedBytes;}
		}
		
		public string ServerIPAddress
		{
			get
			{				
				if (this._server != null) 
				{
					return this._server.Address.ToString ();					
				}
				
				//else
				return String.Empty;
			}
		}
		                            
		//connect to the remote server
		public void StartSession()
		{
			try
			{
                //start local
				Start();
				
				//init
				InitState();

				// Initialize so we can find out when we start sending/receiving
				this._lastPacketReceiveTime = this._sw.ElapsedMilliseconds;
								
				Running = true;
				
				//determine remote server
				IPAddress ipAddress = this.GetIPAddressForRemoteHost();				
				_server = new IPEndPoint(ipAddress, _remotePort);
				
				//verify communication is working first up
				if (! VerifyRemoteServerCommunication(this._server))
                {
                    throw new AUDPException("could not connect to UDP server", 1015);   // Error code 1015: Server does not respond
                }
				
				//this is so we can verify things at the other end								
				Random random = new Random(DateTime.Now.Millisecond);				
				// Random.Next is non-negative, so the id never uses the top bit.
				_sessionID = (uint)random.Next();
				
				//so we can detect order
				_nextSequenceNumber = 1;
			}
			catch(SocketException ex)
			{
				// This matches the English message text, so other locales fall through to the
				// generic exception.
				if (ex.Message.IndexOf("No such host is known") != -1)
                {
                    throw new AUDPException("Error resolving remote hostname:" + this._remoteHostName, 1006);   // Error code 1006: DNS/Hostname Resolution is cited by many vendors
                }
				else
					throw new Exception(ex.Message);
			}
		}

        /// <summary>
        /// Run a short UDP connection test against the remote speed test server.  If it responds,
        /// then return true.
        /// </summary>
        private bool VerifyRemoteServerCommunication(IPEndPoint server)
        {
            const int NumPackets = 10;
            const int Timeout = 500; // in milliseconds
            const int MinToReceive = 1; // receive at least 1 to be considered reachable
            // The connection test opens its own socket on port 0, so the OS picks the port and the
            // test does not disturb the main socket; that socket is closed when the test ends.
            UDPConnectionTest UDPtest = new UDPConnectionTest(0, _remoteHostName, _remotePort, networkIPAddress);

            // start the connection test
            try
            {
                bool bPassed = UDPtest.StartTest(NumPackets, Timeout);
                if (bPassed)
                    return true;
            }
            catch (ApplicationException)
            {
                return false;
            }
            finally
            {
                UDPtest.Stop();
            }

            return false;
        }
        
        private IPAddress GetIPAddressForRemoteHost()
        {
			// Find the address in the ip address list (from system).  
			// Dual-stacked hosts will have multiple entiries, 
			// both v4 and v6.  Pick the one matching our local address family.
            IPAddress remoteIpAddress = null;
						
			IPHostEntry entry = Dns.GetHostEntry(this._remoteHostName);
			
            //find remote address from system data, to pick correct family
            foreach (IPAddress ipAddress in entry.AddressList)
            {
				// Find the one that matches our address family
                if (ipAddress.AddressFamily == this.networkIPAddress.AddressFamily)
                {
                    remoteIpAddress = ipAddress;
                    break;
                }
            }

            // Returns null when no address matches the local family, and building an IPEndPoint
            // from null then throws.
            return remoteIpAddress;
        }

	    public Dictionary<double,int> RTTDictionary
	    {
	        get 
            {
                return this._packetTracker.RoundTripTimeDictionary;    
            }           
	    }
		
		//throughput measures from the client
		public double rxThroughput_kbps(double timeInterval, double elapsedTime)
		{
			return _rxStats.Throughput_kbps(timeInterval,elapsedTime);
		}
		
		public double serverRxThroughput_kbps(double timeInterval, double elapsedTime)
		{
			lock(this)
			{
				int count = 0;
				double sum = 0;
				
				// Keys are receive times in seconds, added in increasing order. The early break
				// relies on enumeration following insertion order, which holds while nothing is
				// removed.
				foreach(double keyTime in ServerThroughputs.Keys)
				{
					if(keyTime > elapsedTime)
					{
						break;	
					}
					if(keyTime >= (elapsedTime - timeInterval))
					{
						double val;
						if(ServerThroughputs.TryGetValue(keyTime, out val))
						{
							count++;
							sum += val;
						}
					}
				}
				
				if(count > 0)
				{
					return sum / count;			
				}
			}
			
			//else
			return 0;
		}
		
		public double txThroughput_kbps(double timeInterval, double elapsedTime)
		{
			return _txStats.Throughput_kbps(timeInterval,elapsedTime);
		}
		
		/// <summary>
		/// One request reserves numResponsePackets consecutive sequence numbers. For example,
		/// request 7 with 3 responses uses 7, 8 and 9, and the next request is 10.
		/// </summary>
		public void SendNextPacket(uint numResponsePackets)
		{			
			//associate packets from queueing here
			EchoRequest request = new EchoRequest(_nextSequenceNumber,_sessionID,(ushort)DownPacketSize,(ushort)numResponsePackets);
			request.SequenceNumber = _nextSequenceNumber;
			request.RequestResponseLength = (ushort)DownPacketSize;
			
			UDPPacketBuffer pb = new UDPPacketBuffer(networkIPAddress.AddressFamily);			
			pb.RemoteEndPoint = _server;
			
			// The request is padded to UpPacketSize bytes on the wire.
			request.CopyToPacketBuffer(pb, UpPacketSize);
			
			//upstream message																
			BeforeSendingPacket(_nextSequenceNumber, UpPacketSize, numResponsePackets);				
			AsyncBeginSend(pb);
			// With 0 responses the sequence number does not advance, and the next request reuses
			// it.
			_nextSequenceNumber += numResponsePackets;
		}

		public double GetElapsedTime()
		{
			return this._sw.ElapsedMilliseconds / 1000.0;
		}
				
		//clear stats
		private void InitState()
		{
			_sw.Reset();
			_sw.Start();
			
			// 1000 slots, so more than 1000 outstanding sequence numbers overwrite each other.
			_packetTracker = new PacketTracker(1000);
			_txStats = new DataTransferStatistics();
			_rxStats = new DataTransferStatistics();
			_bufferedStats = new DataTransferStatistics();			
			ServerThroughputs = new Dictionary<double, double>();
		}		
		
		public void PostStopClient()
		{
			Running = false;
			Stop();
		}
		
		public void BeforeSendingPacket(uint sequenceNumber, int packetSize, uint numResponsePackets)
		{
            lock(this)
			{
				_bufferedStats.AddRecord(_sw.Elapsed.TotalSeconds, packetSize);
				
			    this._packetTracker.QueuePacket(sequenceNumber, _sw.ElapsedMilliseconds);               
			    
			    for(UInt32 x = 1; x < numResponsePackets; x++)
			    {
			    	this._packetTracker.QueueAdditionalResponsePacket(sequenceNumber + x, _sw.ElapsedMilliseconds);
			    }

			}
		}
		
		/// <summary>
		/// The sequence number and response count are decoded from the outgoing buffer, because an
		/// asynchronous send carries no other context.
		/// </summary>
		protected override void PacketSent (UDPPacketBuffer buffer, int bytesSent)
		{
			lock(this)
			{
				_messageDecoderTX.CopyFromPacketBuffer(buffer);
				uint sequenceNumber = _messageDecoderTX.SequenceNumber;
				//stats
				UInt32 numResponsePackets = _messageDecoderTX.RequestResponseCount;

				_packetTracker.SentPacket(sequenceNumber, _sw.ElapsedMilliseconds);
							
				for(UInt32 x = 1; x < numResponsePackets; x++)
				{
					_packetTracker.SentAdditionalResponsePacket(sequenceNumber + x, _sw.ElapsedMilliseconds);
				}
				_txStats.AddRecord(_sw.Elapsed.TotalSeconds, buffer.DataLength);
			}
		}
		protected override void PacketReceived (UDPPacketBuffer buffer)
		{
			lock(this)
			{
				_lastPacketReceiveTime = _sw.ElapsedMilliseconds;
				
				//client message
				_messageDecoderRX.CopyFromPacketBuffer(buffer);
                _rxStats.AddRecord(_sw.Elapsed.TotalSeconds, buffer.DataLength);
				
				//stats
				ServerThroughputs.Add(_sw.Elapsed.TotalSeconds, Convert.ToDouble(_messageDecoderRX.ReceivingThroughput) / 1000.0);				
				uint sequenceNumber =  _messageDecoderRX.SequenceNumber;
				
				_packetTracker.ReceivedPacket(sequenceNumber, _lastPacketReceiveTime);
			}
		}
		
		/// <summary>
        /// This is the number of milliseconds since the test client received since the last packet was from the server
		/// Note this will be useless during a test if the server is "locked up" or carrying on a conversation with someone
		/// else.  This value starts out counting from the start of the test (0) instead of waiting until the first
		/// packet is received.
        /// </summary>
		public long MillisecondsSinceLastPacket
		{
			get
			{
				if (_sw == null) return 0;					// Hasn't been started yet, so nothing to stop
	 		   
				return _sw.ElapsedMilliseconds - _lastPacketReceiveTime;
			}
		}
		
		/// <summary>
		/// Timer to digest sample, when no events are coming in (if out of sample period)
		/// </summary>
		public void OnTimer()
		{
			// Add stats to make sure we have an up-to-date record
			// Receive stats
			if (this._rxStats != null)
			{
				// This locks the stats object, not this instance, so it does not exclude the
				// packet callbacks that lock this instance.
				lock (this._rxStats)
				{
					// A zero-byte record moves the throughput window forward while nothing is
					// flowing, so the rate decays instead of holding its last value.
					this._rxStats.AddRecord(_sw.Elapsed.TotalSeconds,0);		
		}
			}
			
			// Transmit stats
			if (this._txStats != null)
			{
                lock (this._txStats)
                {
				    this._txStats.AddRecord(_sw.Elapsed.TotalSeconds,0);
                }
			}
		}
	}                                   
}
