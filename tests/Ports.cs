/*
 * Both helpers bind to port 0 on loopback so the system picks an unused port, read its number and
 * release it, so the port is only known to be free at that moment.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Loopback ports that nothing listens on when asked for.
    /// </summary>
    static class Ports
    {
        public static int FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public static int FreeTcpPort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
