/*
 * NUnit tests for EchoRequest encoding, PacketTracker ring eviction and loss counting, and
 * SessionKey equality as a dictionary key.
 */
using NUnit.Framework;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;

namespace Welsaro.Datum.Components.AdaptiveUDP.Unit_Tests
{
    [TestFixture]
    public class UnitTests
    {
        [SetUp]
        protected void SetUp()
        {
            Console.WriteLine("*** In Setup() ***");
        }

        [TearDown]
        public void TearDown()
        {
            Console.WriteLine("*** In TearDown() ***\n");
        }

        [Test]
        public void TestEchoRequestToArray()
        {
            EchoRequest mb = new EchoRequest(12345, 54321, 1000, 5);

            byte[] buffer = mb.ToArray();
            // Two plus four plus four plus two plus two bytes gives the 14 checked here.
            Assert.That(buffer.GetLength(0) == 14);
            
            EchoRequest newMb = new EchoRequest();
            newMb.LoadFromArray(buffer);

            // The type comes from the constructor, so this also pins the echo request type value
            // at 0xED00.
            Assert.That(newMb.MessageType == 0xED00);
            Assert.That(newMb.RequestResponseLength == 1000);
            Assert.That(newMb.SessionID == 54321);
            Assert.That(newMb.SequenceNumber == 12345);
            Assert.That(newMb.RequestResponseCount == 5);
        }

        [Test]
        public void TestEncodingDecodingEchoRequest()
        {
            EchoRequest mbTx = new EchoRequest(12345, 54321, 1000, 5);

            // Decode the message            
            EchoRequest mbRx = new EchoRequest();
            UDPPacketBuffer buffer = new UDPPacketBuffer(AddressFamily.InterNetwork);

            // The size argument pads the packet, which the test expects as a data length of 1000,
            // while the fields still decode.
            mbTx.CopyToPacketBuffer(buffer, 1000);
            Assert.That(buffer.DataLength == 1000);

            mbRx.CopyFromPacketBuffer(buffer);

            Assert.That(mbRx.MessageType == 0xED00);
            Assert.That(mbRx.RequestResponseLength == 1000);
            Assert.That(mbRx.SessionID == 54321);
            Assert.That(mbRx.SequenceNumber == 12345);
            Assert.That(mbRx.RequestResponseCount == 5);
        }
      
        [Test]
        public void TestPacketTracker()
        {
            PacketTracker tracker = new PacketTracker(200);
            
            for(UInt32 x = 0; x < 1000; x++)
            {
    			// Each number lands in slot x % 200, so every later number evicts the one 200
    			// below it.
    			tracker.QueuePacket(x, 555);
            }
			
			//simulate 50% loss
			for(UInt32 x = 0; x < 1000; x+=2)
            {
    			// Receives for 0 to 798 find an evicted slot and change no entry, but they still
    			// raise the highest received number and the total.
    			tracker.ReceivedPacket(x, 666);
            }
            
            // Only 800-999 are left in the ring: the even ones arrive, the odd ones below the
            // highest received (999 is still queued) are missing.
            PacketTrackerStats stats = tracker.CalculateStats(1000);
            Assert.That(stats.ReceivedPacketCount, Is.EqualTo(100));
            Assert.That(stats.DroppedPacketCount, Is.EqualTo(99));
            Assert.That(stats.QueuedPacketCount, Is.EqualTo(1));
            // The total counts every ReceivedPacket call, including the 400 for evicted numbers,
            // unlike the ring counts above.
            Assert.That(stats.TotalPacketsReceived, Is.EqualTo(500));
        }
        
        [Test]
        public void TestSessionKey()
        {
    	    // These are two separate endpoint objects with the same address and port, so the
    	    // lookup passes only if SessionKey compares by value.
    	    EndPoint ep1 = new IPEndPoint(IPAddress.Any,0);
    	    EndPoint ep2 = new IPEndPoint(IPAddress.Any,0);
    	    uint sid1 = 999;
    	    uint sid2 = 999;
    	    
    	    SessionKey sk1 = new SessionKey(ep1,sid1);
	        SessionKey sk2 = new SessionKey(ep2,sid2);

    	    Dictionary<SessionKey,SessionKey> dict = new Dictionary<SessionKey, SessionKey>();
    	    
    	    dict.Add(sk1,sk1);
    	    
    	    Assert.That(dict.ContainsKey(sk2));
        }
	}
}
