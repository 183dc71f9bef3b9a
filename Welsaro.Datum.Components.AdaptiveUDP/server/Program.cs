using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// Starts the Adaptive UDP echo server: EchoServer.exe PORT [LOCAL_ADDRESS]. It runs until
    /// stopped, with the session trace lines on the console.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            Trace.AutoFlush = true;

            UDPEchoServer server = new UDPEchoServer(int.Parse(args[0]), args.Length > 1 ? IPAddress.Parse(args[1]) : null);
            server.Start();
            Console.WriteLine("echo server on UDP port {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
