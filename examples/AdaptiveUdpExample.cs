using System;
using System.Net;
using System.Threading;
using Welsaro.Datum.Components.AdaptiveUDP;

namespace Examples
{
    /// <summary>
    /// The echo clients against the echo server on 127.0.0.1: Examples.exe udp PORT
    /// </summary>
    static class AdaptiveUdpExample
    {
        public static void Run(string[] args)
        {
            int port = int.Parse(args[1]);

            UDPConnectionTest test = new UDPConnectionTest(0, "127.0.0.1", port, IPAddress.Loopback);
            Console.WriteLine("connection test: {0}", test.StartTest(5, 200) ? "passed" : "failed");

            UDPEchoClient client = new UDPEchoClient(0, "127.0.0.1", "127.0.0.1", port, 100, 1000, 10);
            client.StartSession();
            // The 3-second end time is checked before each send, with PacketInterval slept between
            // sends.
            for (DateTime end = DateTime.Now.AddSeconds(3); DateTime.Now < end; Thread.Sleep(client.PacketInterval))
                client.SendNextPacket(2);
            Thread.Sleep(500);
            PacketTrackerStats stats = client.PacketTrackerStats;
            Console.WriteLine("echo client: sent {0}, received {1}, missing {2}, out of order {3}",
                stats.TotalPacketsSent, stats.ReceivedPacketCount, stats.DroppedPacketCount, stats.OutOfOrderPacketCount);
            Console.WriteLine("echo client: rx {0:0.0} kbps, server rx {1} bps, server received {2} bytes",
                client.RxThroughput(3), client.ServerRxThroughput, client.ServerReceivedBytes);
            Console.WriteLine("echo client: round trip mean {0:0.0} ms, last {1:0.0} ms", stats.MeanRoundTripTime, stats.LastRoundTripTime);
            client.PostStopClient();

            UDPEchoClientSimple simple = new UDPEchoClientSimple(0, "127.0.0.1", "127.0.0.1", port, 100, 1000, 10, 8, 2);
            Thread runner = new Thread(simple.Run);
            runner.Start();
            Thread.Sleep(3000);
            simple.Stopped = true;
            runner.Join();
            Console.WriteLine("simple client: rx {0} packets, tx {1} packets, rx {2:0.0} kbps", simple.PacketsRX, simple.PacketsTX, simple.RxThroughput(3));
        }
    }
}
