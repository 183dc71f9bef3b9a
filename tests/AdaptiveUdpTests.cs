/*
 * Each test gets a UDPEchoServer on a free loopback port and a client socket with a receive
 * timeout, and both are closed afterwards. The tests check the server's answer to an EchoRequest,
 * which is a run of numbered responses carrying session counters, and its plain echo of any other
 * datagram. They then exercise the connection test, the two echo clients' packet counting and
 * in-flight limit, and SessionTracker's keys and idle removal.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Welsaro.Datum.Components.AdaptiveUDP;

namespace Tests
{
    [TestFixture]
    public class AdaptiveUdpTests
    {
        private UDPEchoServer _server;
        private int _port;
        private UdpClient _udp;

        [SetUp]
        public void SetUp()
        {
            _port = Ports.FreeUdpPort();
            _server = new UDPEchoServer(_port, IPAddress.Loopback);
            _server.Start();
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With the timeout, a missing reply makes Receive throw a SocketException after two
            // seconds instead of blocking the test for ever.
            _udp.Client.ReceiveTimeout = 2000;
        }

        [TearDown]
        public void TearDown()
        {
            _udp.Close();
            _server.Stop();
        }

        private byte[] Exchange(byte[] request)
        {
            _udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, _port));
            return ReceiveNext();
        }

        [Test]
        public void ServerAnswersARequestWithNumberedResponsesCarryingItsSession()
        {
            // As the asserts below show, this request brings three responses of 100 bytes each for
            // session 77, numbered 5, 6 and 7, and the server counts 14 received bytes for the
            // request.
            byte[] request = new EchoRequest(5, 77, 100, 3).ToArray();
            for (uint i = 0; i < 3; i++)
            {
                // Only the first response is triggered by a send; the other two come from the same
                // request and are only read.
                byte[] answer = i == 0 ? Exchange(request) : ReceiveNext();
                EchoResponse response = new EchoResponse();
                response.LoadFromArray(answer);
                Assert.That(answer.Length, Is.EqualTo(100));
                Assert.That(response.MessageType, Is.EqualTo(MessageEnums.EchoResponseMessageType));
                Assert.That(response.SessionID, Is.EqualTo(77));
                Assert.That(response.SequenceNumber, Is.EqualTo(5 + i));
                Assert.That(response.ReceivedPackets, Is.EqualTo(1));
                Assert.That(response.ReceivedBytes, Is.EqualTo(14));
                // The sent counters cover what went out before this response: 0, 1 and 2 packets,
                // and 0, 100 and 200 bytes.
                Assert.That(response.SentPackets, Is.EqualTo(i));
                Assert.That(response.SentBytes, Is.EqualTo(100 * i));
            }

            // the second request is counted on the same session
            EchoResponse next = new EchoResponse();
            // Sent from the same socket on session 77, this request moves the counters on to 2
            // received packets and 3 sent before its first response.
            next.LoadFromArray(Exchange(new EchoRequest(8, 77, 50, 1).ToArray()));
            Assert.That(next.ReceivedPackets, Is.EqualTo(2));
            Assert.That(next.SentPackets, Is.EqualTo(3));
        }

        /// <summary>
        /// Receive fills in the sender through the ref argument, and the sender is not checked
        /// here.
        /// </summary>
        private byte[] ReceiveNext()
        {
            IPEndPoint from = null;
            return _udp.Receive(ref from);
        }

        [Test]
        public void ServerEchoesAnyOtherPacketAsItCame()
        {
            // A datagram that is not an EchoRequest comes back unchanged, byte for byte.
            Assert.That(Encoding.ASCII.GetString(Exchange(Encoding.ASCII.GetBytes("ping"))), Is.EqualTo("ping"));
        }

        [Test]
        public void ConnectionTestPassesAgainstTheServerAndFailsWhereNothingAnswers()
        {
            // The same test run against a freshly picked free port, where nothing listens, must
            // return false.
            Assert.That(new UDPConnectionTest(0, "127.0.0.1", _port, IPAddress.Loopback).StartTest(5, 100), Is.True);
            Assert.That(new UDPConnectionTest(0, "127.0.0.1", Ports.FreeUdpPort(), IPAddress.Loopback).StartTest(3, 100), Is.False);
        }

        [Test]
        public void EchoClientTracksSentReceivedAndMissingPackets()
        {
            UDPEchoClient client = new UDPEchoClient(0, "127.0.0.1", "127.0.0.1", _port, 100, 200, 10);
            client.StartSession();
            for (int i = 0; i < 20; i++)
            {
                // Each send asks for 2 responses, so 20 sends expect 40. Each response counts
                // either as received or as dropped, so the two counts must sum to 40, and the
                // server must count 2000 bytes, 100 per request.
                client.SendNextPacket(2);
                Thread.Sleep(20);
            }
            // The pause lets the last responses arrive before the stats are read, and they are
            // read before PostStopClient.
            Thread.Sleep(300);
            PacketTrackerStats stats = client.PacketTrackerStats;
            client.PostStopClient();

            Assert.That(stats.TotalPacketsSent, Is.EqualTo(20));
            Assert.That(stats.TotalPacketsReceived, Is.EqualTo(40));
            Assert.That(stats.ReceivedPacketCount + stats.DroppedPacketCount, Is.EqualTo(40));
            Assert.That(client.ServerReceivedBytes, Is.EqualTo(20 * 100));
        }

        [Test]
        public void EchoClientFailsToStartWhereNothingAnswersAndReleasesItsTestSocket()
        {
            UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            UDPEchoClient client = new UDPEchoClient(0, "127.0.0.1", "127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port, 100, 200, 10);
            // StartSession fails because its connection test gets no answer from the silent
            // socket.
            AUDPException e = Assert.Throws<AUDPException>(() => client.StartSession());
            Assert.That(e.ErrorCode, Is.EqualTo(1015));

            // the connection test's port, seen on its pings, is closed: a datagram sent there is refused
            IPEndPoint tester = null;
            silent.Receive(ref tester);
            silent.Close();
            // Connecting the socket makes the port-unreachable reply surface as an error on the
            // next Receive. Its code differs by platform, so either refused or reset is accepted.
            _udp.Connect(tester);
            _udp.Send(new byte[1], 1);
            SocketException refused = Assert.Throws<SocketException>(() => ReceiveNext());
            Assert.That(refused.SocketErrorCode, Is.EqualTo(SocketError.ConnectionRefused).Or.EqualTo(SocketError.ConnectionReset));
        }

        [Test]
        public void SimpleClientKeepsItsInFlightLimit()
        {
            // nothing answers, so the client stops sending once 8 requests are in flight
            UDPEchoClientSimple client = new UDPEchoClientSimple(0, "127.0.0.1", "127.0.0.1", Ports.FreeUdpPort(), 100, 200, 10, 8, 1);
            // Run loops on its own thread until Stopped is set, and Join waits for it to notice
            // the flag.
            Thread runner = new Thread(client.Run);
            runner.Start();
            Thread.Sleep(500);
            client.Stopped = true;
            runner.Join();
            // The count must be exactly 8: the limit is reached but not passed, and with no
            // answers none is retired.
            Assert.That(client.InFlightPackets, Is.EqualTo(8));
            Assert.That(client.PacketsRX, Is.EqualTo(0));
        }

        [Test]
        public void SimpleClientReceivesTheResponsesItAsksFor()
        {
            UDPEchoClientSimple client = new UDPEchoClientSimple(0, "127.0.0.1", "127.0.0.1", _port, 100, 200, 10, 8, 2);
            Thread runner = new Thread(client.Run);
            runner.Start();
            Thread.Sleep(500);
            client.Stopped = true;
            runner.Join();
            Thread.Sleep(100);
            // With the last constructor argument at 2 rather than 1, more packets come in than go
            // out, and throughput over the 0.5-second run must be positive.
            Assert.That(client.PacketsRX, Is.GreaterThan(client.PacketsTX));
            Assert.That(client.RxThroughput(0.5), Is.GreaterThan(0));
        }

        [Test]
        public void SessionTrackerKeepsOneSessionPerEndpointAndIdAndRemovesIdleOnes()
        {
            SessionTracker tracker = new SessionTracker();
            EndPoint ep = new IPEndPoint(IPAddress.Loopback, 1000);
            // Sessions are keyed by endpoint value and id. An equal but separate IPEndPoint finds
            // the same session, while another id or another port gets a new one.
            Session session = tracker.GetSession(ep, 1);
            Assert.That(tracker.GetSession(new IPEndPoint(IPAddress.Loopback, 1000), 1), Is.SameAs(session));
            Assert.That(tracker.GetSession(ep, 2), Is.Not.SameAs(session));
            Assert.That(tracker.GetSession(new IPEndPoint(IPAddress.Loopback, 1001), 1), Is.Not.SameAs(session));

            // A fresh session survives removal. Once its LastTime lies 11 seconds back it is
            // removed, and asking again creates a new session.
            tracker.RemoveOldSessions();
            Assert.That(tracker.GetSession(ep, 1), Is.SameAs(session));
            session.LastTime = DateTime.Now.AddSeconds(-11);
            tracker.RemoveOldSessions();
            Assert.That(tracker.GetSession(ep, 1), Is.Not.SameAs(session));
        }
    }
}
