/*
 * Drives GarminGPS18 through Initialize, SendPacket, GetPacket and StopGPS, and decodes raw byte
 * arrays with Packet_t, GarminPVTPacket and GarminSatPacket. The byte tests build buffers in the
 * field order each decoder reads, so a change to a decoder's offsets shows up here. The last test
 * checks that the provider factory finds only this driver and that the device path lookup matches
 * the vendor and product ids.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Datum;
using NUnit.Framework;
using Welsaro.Components.GarminGPS18;

namespace Tests
{
    /// <summary>
    /// The Garmin GPS 18 driver on the Garmin USB device stand-in (stubs/GarminUsb), and its packet decoders.
    /// </summary>
    [TestFixture]
    public class GarminTests
    {
        [Test]
        public void HandshakeThenPvtPacketsUntilStopped()
        {
            // Sets the position that the test then expects back, in degrees, from the decoded
            // packet.
            Environment.SetEnvironmentVariable("GARMIN_STANDIN_POSITION", "51.5,-0.125");
            GarminGPS18 gps = new GarminGPS18();
            Assert.That(gps.Initialize(), Is.True);
            // After Initialize the USB packet size is expected to be 64.
            Assert.That(gps.gUSBPacketSize.ToInt32(), Is.EqualTo(64));

            // Command packet of type 20, id 10 and one data byte of 49; the reply is expected as
            // type 20, id 51, and is decoded as PVT.
            gps.SendPacket(new GarminGPS18.Packet_t(20, 10, 1, 49));
            GarminGPS18.Packet_t packet = gps.GetPacket();
            Assert.That(packet.mPacketType, Is.EqualTo(20));
            Assert.That(packet.mPacketID, Is.EqualTo(51));
            GarminGPS18.GarminPVTPacket pvt = new GarminGPS18.GarminPVTPacket(packet.mData, packet.mDataSize);
            Assert.That(pvt.lat, Is.EqualTo(51.5).Within(1e-6));
            Assert.That(pvt.lon, Is.EqualTo(-0.125).Within(1e-6));
            Assert.That(pvt.fix, Is.EqualTo(3));

            gps.StopGPS();
            // Once stopped, GetPacket no longer yields id 51.
            Assert.That(gps.GetPacket().mPacketID, Is.Not.EqualTo(51));
        }

        [Test]
        public void TheDeviceOpensForOneProviderAtATime()
        {
            GarminGPS18 gps = new GarminGPS18();
            Assert.That(gps.Initialize(), Is.True);
            try
            {
                // A second instance cannot open the device while the first holds it; the finally
                // stops the first so later tests can open it.
                Assert.That(new GarminGPS18().Initialize(), Is.False);
            }
            finally
            {
                gps.StopGPS();
            }
        }

        [Test]
        public void PacketHeaderAndDataAreReadFromBytes()
        {
            // Type, id and data size are little-endian 32-bit values at offsets 0, 4 and 8, with
            // data from 12. Only the three bytes the size names are taken, and the trailing two
            // are dropped.
            byte[] bytes = { 20, 0, 0, 0, 51, 0, 0, 0, 3, 0, 0, 0, 7, 8, 9, 0, 0 };
            GarminGPS18.Packet_t packet = new GarminGPS18.Packet_t(bytes, bytes.Length);
            Assert.That(packet.mPacketType, Is.EqualTo(20));
            Assert.That(packet.mPacketID, Is.EqualTo(51));
            Assert.That(packet.mData, Is.EqualTo(new byte[] { 7, 8, 9 }));

            GarminGPS18.Packet_t command = new GarminGPS18.Packet_t(20, 10, 1, 49);
            Assert.That(command.mDataSize, Is.EqualTo(1));
            Assert.That(command.mData[0], Is.EqualTo(49));
        }

        [Test]
        public void PvtPositionIsTurnedFromRadiansToDegrees()
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            // The 64-byte layout skips 16 bytes, then has a ushort fix at 16 and doubles for time
            // of week, latitude and longitude in radians at 18, 26 and 34. After 16 more skipped
            // bytes come a short at 58 and the day count as a uint at 60.
            writer.Write(new byte[16]);
            writer.Write((ushort)2);
            writer.Write(1000.0);
            writer.Write(1.0);
            writer.Write(-0.5);
            writer.Write(new byte[16]);
            writer.Write((short)18);
            writer.Write(12000u);

            GarminGPS18.GarminPVTPacket pvt = new GarminGPS18.GarminPVTPacket(data.ToArray(), 64);
            // 1 radian is 180 / π ≈ 57.2958 degrees, and -0.5 radian is -90 / π.
            Assert.That(pvt.lat, Is.EqualTo(180 / Math.PI).Within(1e-6));
            Assert.That(pvt.lon, Is.EqualTo(-90 / Math.PI).Within(1e-6));
            Assert.That(pvt.gps_tow, Is.EqualTo(1000.0));
            Assert.That(pvt.grmn_days, Is.EqualTo(12000));
        }

        [Test]
        public void SatellitePacketHoldsTwelveRecords()
        {
            // Twelve 7-byte records: id byte, ushort snr, elevation byte, ushort azimuth and
            // status byte. Record 11 has snr 100 × 11 = 1100 and azimuth 30 × 11 = 330.
            byte[] data = new byte[84];
            for (int i = 0; i < 12; i++)
            {
                data[7 * i] = (byte)(i + 1);
                BitConverter.GetBytes((ushort)(100 * i)).CopyTo(data, 7 * i + 1);
                data[7 * i + 3] = 45;
                BitConverter.GetBytes((ushort)(30 * i)).CopyTo(data, 7 * i + 4);
                data[7 * i + 6] = 1;
            }
            GarminGPS18.GarminSatPacket sat = new GarminGPS18.GarminSatPacket(data, 84);
            Assert.That(sat.svid, Is.EqualTo(Enumerable.Range(1, 12).Select(i => (byte)i)));
            Assert.That(sat.snr[11], Is.EqualTo(1100));
            Assert.That(sat.azmth[11], Is.EqualTo(330));
            Assert.That(sat.elev.Distinct().Single(), Is.EqualTo(45));
        }

        [Test]
        public void OnlyTheGarminProviderIsFound()
        {
            Assert.That(GPSProviderFactory.GetProvider().Select(p => p.GetType()), Is.EqualTo(new[] { typeof(GarminGPS18) }));

            // Looks up the device path by interface guid and product and vendor ids; the returned
            // unmanaged string is read and then freed here.
            IntPtr path = NativeDefinitions.GetFileNameByDevGuid(GarminGPS18.garmin_guid, "PID_0003", "VID_091E");
            Assert.That(Marshal.PtrToStringAuto(path), Does.Contain("vid_091e&pid_0003"));
            Marshal.FreeHGlobal(path);
        }
    }
}
