/*
 * Starts the Garmin GPS 18 and asks it for position reports. It skips packets until one of type 20
 * and ID 51 arrives, decodes that packet's data as a position record, prints latitude, longitude
 * and fix, and then stops the GPS.
 */
using System;
using Welsaro.Components.GarminGPS18;

namespace Examples
{
    /// <summary>
    /// Reads one position from a Garmin GPS 18 USB: Examples.exe garmin
    /// </summary>
    static class GarminExample
    {
        public static void Run(string[] args)
        {
            GarminGPS18 gps = new GarminGPS18();
            if (!gps.Initialize())
            {
                Console.WriteLine("no Garmin GPS 18 found");
                return;
            }
            gps.SendPacket(new GarminGPS18.Packet_t(20, 10, 1, 49));  // start PVT

            GarminGPS18.Packet_t packet;
            // GetPacket is called until such a packet appears, with no count or time limit, so the
            // loop runs for as long as the device sends other packets.
            do
            {
                packet = gps.GetPacket();
            }
            while (packet.mPacketType != 20 || packet.mPacketID != 51);

            GarminGPS18.GarminPVTPacket pvt = new GarminGPS18.GarminPVTPacket(packet.mData, packet.mDataSize);
            Console.WriteLine("latitude {0:0.000000}, longitude {1:0.000000}, fix {2}", pvt.lat, pvt.lon, pvt.fix);
            gps.StopGPS();
        }
    }
}
