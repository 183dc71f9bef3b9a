using System;
using System.Linq;
using NUnit.Framework;
using System.Diagnostics;

using Welsaro.Datum.Components.AdaptiveUDP;
using System.Net.Sockets;

namespace Welsaro.Datum.Components.AdaptiveUDP.Unit_Tests
{
    /// <summary>
    /// These tests assert wall-clock limits, so their results depend on the speed and load of the
    /// machine running them.
    /// </summary>
    [TestFixture]
    [Category("Performance")]
    public class PerformanceTests
    {

        // This function is automatically called prior to each test
        [SetUp]
        protected void SetUp()
        {
            System.Console.WriteLine("*** In Setup() ***");
        }

        // This function is automatically called after each test
        [TearDown]
        public void TearDown()
        {
            System.Console.WriteLine("*** In TearDown() ***\n");
        }

        /// <summary>
        /// A simple performance test that serializes an Echo Request Message 1000000 times
        /// </summary>
        [Test]
        public void TestEncode1000000EchoRequests()
        {

            // The timing includes the asserts and the per-iteration decoder allocation, not just
            // the encoding.
            Stopwatch sw = new Stopwatch();
            sw.Start();            

            // The arguments are sequence number 12345, session ID 54321, response length 1000 and
            // response count 5, matching the asserts below.
            EchoRequest er = new EchoRequest(12345, 54321, 1000, 5);

            // Encode and Decode this object many times and make sure the data agrees
            for (int i = 0; i < 1000000; i++)
            {
                byte[] arr = er.ToArray();

                Assert.That(arr.GetLength(0) == EchoRequest.MessageLength);

                EchoRequest er2 = new EchoRequest();

                er2.LoadFromArray(arr);

                Assert.That(er2.MessageType == MessageEnums.EchoRequestMessageType);
                Assert.That(er2.RequestResponseLength == 1000);
                Assert.That(er2.SessionID == 54321);
                Assert.That(er2.SequenceNumber == 12345);
                Assert.That(er2.RequestResponseCount == 5);
            }


            Console.WriteLine("Test ran in " + sw.Elapsed);

            // make sure this test ran less than 5 seconds... this should be quite
            // conservative.
            
            Assert.That(sw.ElapsedMilliseconds < 5000);

        }


        /// <summary>
        /// A simple performance test that serializes an Echo Response Message 1000000 times
        /// </summary>
        [Test]
        public void TestEncode1000000EchoResponses()
        {

            Stopwatch sw = new Stopwatch();
            sw.Start();            
            

            // The arguments in order are session 987654, sequence 321, throughputs 123 and 4567,
            // bytes 890 and 123, packets 456 and 1234, and 345 ms.
            EchoResponse er = new EchoResponse(987654, 321, 123, 4567, 890, 123, 456, 1234, 345);
            
            // Encode and Decode this object many times and make sure the data agrees
            for (int i = 0; i < 1000000; i++)
            {
                byte[] arr = er.ToArray();

                // This equals 38 bytes, the sum of the ten encoded fields.
                Assert.That(arr.GetLength(0) == EchoResponse.MessageLength);

                // A fresh decoder each pass means every checked field must come from the array,
                // not from leftover state.
                EchoResponse er2 = new EchoResponse();

                er2.LoadFromArray(arr);

                Assert.That(er2.SessionID == 987654);
                Assert.That(er2.MessageType == MessageEnums.EchoResponseMessageType);
                Assert.That(er2.SequenceNumber == 321);
                Assert.That(er2.ReceivingThroughput == 123);
                Assert.That(er2.SendingThroughput == 4567 );
                Assert.That(er2.ReceivedBytes == 890);                
                Assert.That(er2.SentBytes == 123);
                Assert.That(er2.ReceivedPackets == 456);
                Assert.That(er2.SentPackets == 1234);
                Assert.That(er2.ElapsedMilliSeconds == 345);
            }

            Console.WriteLine("Test ran in " + sw.Elapsed);

            // make sure this test ran less than 8 seconds.
            Assert.That(sw.ElapsedMilliseconds < 8000);
        }


        /// <summary>
        /// A performance test that creates a UDP packet with an Echo Request Message 1000000 times
        /// </summary>
        [Test]
        public void TestCreateEchoRequestMessageAndBuffer1000000Packets()
        {

            Stopwatch sw = new Stopwatch();
            sw.Start();

            for (int i = 0; i < 1000000; i++)
            {
                EchoRequest er = new EchoRequest(12345, 54321, 1000, 5);        
                // A new 4096-byte buffer is allocated on every pass. This is the cost the V2 test
                // leaves out.
                UDPPacketBuffer buffer = new UDPPacketBuffer(AddressFamily.InterNetwork);
                // Padding to 1000 makes DataLength 1000, since the encoded request is shorter.
                er.CopyToPacketBuffer(buffer, 1000);
            }

            Console.WriteLine("Test ran in " + sw.Elapsed);

            // make sure this test ran less than 4 seconds.
            Assert.That(sw.ElapsedMilliseconds < 4000);
        }

        /// <summary>
        /// A performance test that creates and updates a UDP packet with an Echo Request Message 1000000 times
        /// </summary>
        [Test]
        public void TestCreateEchoRequestMessageAndBuffer1000000PacketsV2()
        {
            // create a single buffer
            // don't include the time to do this in the measurement.
            UDPPacketBuffer buffer = new UDPPacketBuffer(AddressFamily.InterNetwork);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            for (int i = 0; i < 1000000; i++)
            {
                EchoRequest er = new EchoRequest(12345, 54321, 1000, 5);                
                er.CopyToPacketBuffer(buffer, 1000);
            }

            Console.WriteLine("Test ran in " + sw.Elapsed);

            // make sure this test ran less than 2 seconds.
            Assert.That(sw.ElapsedMilliseconds < 2000);
        }

        /// <summary>
        /// A performance test of the DataTransferStatistics class
        /// </summary>
        [Test]
        public void TestDataTransferStatistics()
        {
            DataTransferStatistics dts = new DataTransferStatistics();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // add 1000000 transfer records
            int i;
            for (i = 0; i < 1000000; i++)
            {
                // One 100-byte record arrives per millisecond up to 999.999 s. With the default
                // 3600 s history nothing is purged, so all one million records stay in the list.
                dts.AddRecord((i/1000.0), 100);                              
            }

            Console.WriteLine("1000000 additions took:{0}", sw.Elapsed);

            sw.Reset();
            sw.Start();

            double tput=0;

            // perform a 1000 of these queries
            for (i = 0; i < 1000; i++)
            {
                // Each query walks from the head only until records fall before the 1 s window,
                // about a thousand records. The expected rate is about 800 kbps (100000 bytes/s).
                tput = dts.CurrentThroughput_kbps(1);
            }

            Console.WriteLine("1000 calculate throughput{0}, tput={1}", sw.Elapsed, tput);
            Assert.That(tput, Is.EqualTo(800).Within(1).Percent);
        }


    }
}
