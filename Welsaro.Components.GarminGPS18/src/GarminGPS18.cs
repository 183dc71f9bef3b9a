using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Welsaro.Datum.Utils;


namespace Welsaro.Components.GarminGPS18
{
    public class GarminGPS18 : IGPSProvider
    {
        #region CONSTANTS
        public static Guid garmin_guid = new Guid("2C9C45C2-8E7D-4C08-A12D-816BBAE722C0");
        public static uint GARMIN_USB_API_VERSION = 1;
        /// <summary>
        /// This is the chunk size GetPacket uses when draining leftover data with ReadFile.
        /// </summary>
        public static uint GARMIN_USB_MAX_BUFFER_SIZE = 4096;
        /// <summary>
        /// This is the size of one interrupt-in read; GetPacket treats a full read as a sign that
        /// more data follows.
        /// </summary>
        public static uint GARMIN_USB_INTERRUPT_DATA_SIZE = 64;

        // Device types
        private const uint FILE_DEVICE_UNKNOWN = 0x00000022;
        private const uint FILE_DEVICE_HAL = 0x00000101;
        private const uint FILE_DEVICE_CONSOLE = 0x00000102;
        private const uint FILE_DEVICE_PSL = 0x00000103;

        // buffer method
        private const uint METHOD_BUFFERED = 0;    // access through the system buffer
        private const uint METHOD_IN_DIRECT = 1;    // direct access (reading)
        private const uint METHOD_OUT_DIRECT = 2;    // direct access (writing)
        private const uint METHOD_NEITHER = 3;    // no access to the user address space

        // access mode
        private const uint FILE_ANY_ACCESS = 0; // no particular access requested
        private const uint FILE_READ_ACCESS = 1; // read access is needed
        private const uint FILE_WRITE_ACCESS = 2; // write access is needed

        public static uint IOCTL_GARMIN_USB_API_VERSION = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x800, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static uint IOCTL_GARMIN_USB_INTERRUPT_IN = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x850, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static uint IOCTL_GARMIN_USB_BULK_OUT_PACKET_SIZE = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x851, METHOD_BUFFERED, FILE_ANY_ACCESS);
       
        #endregion

        #region STRUCTS
        /// <summary>
        /// With Pack = 1 the header is 12 bytes (1 + 1 + 2 + 2 + 2 + 4) with no padding, followed
        /// by the fixed 512-byte data array, so Marshal.SizeOf gives 524. mData must hold exactly
        /// 512 bytes whenever the struct is marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Packet_t
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte mPacketType;        ///< packet type of the packet
            [MarshalAs(UnmanagedType.U1)]
            public byte mReserved1;   ///< this should be zero
            [MarshalAs(UnmanagedType.U2)]
            public ushort mReserved2;  ///< this should also be zero
            [MarshalAs(UnmanagedType.U2)]
            public ushort mPacketID;        ///< id of the packet
            [MarshalAs(UnmanagedType.U2)]
            public ushort mReserved3;  ///< this should also be zero
            [MarshalAs(UnmanagedType.U4)]
            public uint mDataSize;     ///< size of the data that is legal in the buffer
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] mData;   /**< packet data */

            public Packet_t(byte type, ushort id, uint dataSize, byte data)
            {
                this.mPacketType = type;
                this.mReserved1 = 0;
                this.mReserved2 = 0;
                this.mPacketID = id;
                this.mReserved3 = 0;
                // Only mData[0] takes the data argument; the other 511 bytes stay zero. mDataSize
                // declares how many of them the device reads.
                this.mDataSize = dataSize;
                mData = new byte[512];
                mData[0] = data;
            }

            public Packet_t(byte[] buffer, int len)
            {
                // Reads the 12-byte header and then mDataSize bytes. ReadBytes returns fewer bytes
                // if len runs out first, and a buffer shorter than 12 bytes throws
                // EndOfStreamException.
                MemoryStream ms = new MemoryStream(buffer, 0, len);
                BinaryReader br = new BinaryReader(ms);
                this.mPacketType = br.ReadByte();
                this.mReserved1 = br.ReadByte();
                this.mReserved2 = br.ReadUInt16();
                this.mPacketID = br.ReadUInt16();
                this.mReserved3 = br.ReadUInt16();
                this.mDataSize = br.ReadUInt32();
                mData = br.ReadBytes((int)this.mDataSize);
                br.Close();
                ms.Close();
            }
        }

        public class GarminSatPacket
        {
            MemoryStream ms;
            BinaryReader br;
            public byte[] svid;    ///< Satellite ID
            public ushort[] snr;      ///< 0-999 dB-Hz (send code 49)
            public byte[] elev;    ///< -90 to 90 degrees
            public ushort[] azmth;    ///< 0 to 359 degrees
            public byte[] status;  ///< valid/ephemeris/differential mask

            /// <summary>
            /// Data is read as 12 records of 7 bytes each (svid 1, snr 2, elev 1, azmth 2, status
            /// 1), 84 bytes in all, from the start of mData. mDataSize is not used, and an array
            /// shorter than 84 bytes throws EndOfStreamException.
            /// </summary>
            public GarminSatPacket(byte[] mData, uint mDataSize)
            {
                ms = new MemoryStream(mData, 0, mData.Length);
                br = new BinaryReader(ms);
                svid = new byte[12];
                snr = new ushort[12];
                elev = new byte[12];
                azmth = new ushort[12];
                status = new byte[12];
                for (int i = 0; i < 12; i++)
                {
                    svid[i] = br.ReadByte();
                    snr[i] = br.ReadUInt16();
                    elev[i] = br.ReadByte();
                    azmth[i] = br.ReadUInt16();
                    status[i] = br.ReadByte();
                }
                br.Close();
                ms.Close();
            }
            public GarminSatPacket() { }
        };

        public class GarminInfoPacket
        {
            MemoryStream ms;
            BinaryReader br;
            public StringBuilder info;

            public GarminInfoPacket(byte[] mData, int mDataSize)
            {
                ms = new MemoryStream(mData, 0, mData.Length);
                br = new BinaryReader(ms);
                info = new StringBuilder(100);
                // All of mData is decoded as UTF-8, the BinaryReader default. mDataSize is not
                // used, so any bytes after the text also end up in info.
                this.info.Append(br.ReadChars(mData.Length));
                br.Close();
                ms.Close();
            }
        }

        public class GarminPVTPacket
        {
            MemoryStream ms;
            BinaryReader br;
            public float alt;       ///< Altitude above WGS 84 reference ellipsoid
            public float epe;       ///< Expected position error
            public float eph;       ///< Expected horizontal position error
            public float epv;       ///< Expected vertical position error
            public ushort fix;       ///< type of position fix
            public double gps_tow;   ///< Seconds since the GPS week started
            public double lat;       ///< Latitude in degrees
            public double lon;       ///< Longitude in degrees
            public float lon_vel;   ///< velocity East in meters per second
            public float lat_vel;   ///< velocity North in meters per second
            public float alt_vel;   ///< velocity Up in meters per second
            public float msl_hght;  ///< Height of WGS 84 ellipsoid above mean sea level
            public short leap_sec;   ///< Difference between GPS and UTC
            public uint grmn_days;   ///< Days since Dec 31, 1989

            public GarminPVTPacket(byte[] mData, uint mDataSize)
            {
                // Fields are read back to back in little-endian order: four floats (bytes 0-15),
                // fix (16-17), gps_tow (18-25), lat (26-33), lon (34-41), four floats (42-57),
                // leap_sec (58-59) and grmn_days (60-63). mDataSize must be at least 64, or a read
                // throws EndOfStreamException.
                ms = new MemoryStream(mData, 0, (int)mDataSize);
                br = new BinaryReader(ms);
                alt = br.ReadSingle();
                epe = br.ReadSingle();
                eph = br.ReadSingle();
                epv = br.ReadSingle();
                fix = br.ReadUInt16();
                gps_tow = br.ReadDouble();
                // The device sends latitude and longitude in radians, and multiplying by 180 /
                // 3.14159265 gives degrees. For example, 0.9 rad becomes about 51.566 degrees,
                // which is then rounded to 13 decimals.
                lat = Math.Round(br.ReadDouble() * 180d / 3.14159265, 13);
                lon = Math.Round(br.ReadDouble() * 180d / 3.14159265, 13);
                lon_vel = br.ReadSingle();
                lat_vel = br.ReadSingle();
                alt_vel = br.ReadSingle();
                msl_hght = br.ReadSingle();
                leap_sec = br.ReadInt16();
                grmn_days = br.ReadUInt32();
                br.Close();
                ms.Close();
            }
            public GarminPVTPacket() { }
        };
        #endregion

        #region OBJECT VARIABLES
        /// <summary>
        /// gUSBPacketSize carries a number from the driver, not a pointer. DevHandle is the open
        /// device handle, zero when none was found, or -1 when the device could not be opened.
        /// </summary>
        public IntPtr gUSBPacketSize, DevHandle;
        #endregion

        #region PUBLIC FUNCTIONS
        /// <summary>
        /// True when a Garmin USB interface (VID_091E, PID_0003) is present.
        /// </summary>
        public bool IsDevicePresent()
        {
            return NativeDefinitions.CheckForDeviceByGuid(garmin_guid, "PID_0003", "VID_091E");
        }

        /// <summary>
        /// Opens the device, reads the bulk-out packet size, sends a type 0, ID 5 packet, and polls
        /// up to 10 times, 100 ms apart, for a type 0, ID 6 reply. Returns false when no device
        /// interface is found or it can't be opened; true is returned whether or not the reply
        /// arrives.
        /// </summary>
        public bool Initialize()
        {
            uint n;
            Packet_t pv = new Packet_t(0, 5, 0, 0);
            
            DevHandle = NativeDefinitions.GetDeviceHandleByGuid(garmin_guid);
            // GetDeviceHandleByGuid returns zero when no interface of the GUID is present, and
            // CreateFile's invalid handle (-1) when the device can't be opened.
            if (DevHandle != IntPtr.Zero && DevHandle != new IntPtr(-1))
            {
                // Fills gUSBPacketSize, which SendPacket divides by, so SendPacket must not run
                // before this call.
                NativeDefinitions.DeviceIoControl(DevHandle, IOCTL_GARMIN_USB_BULK_OUT_PACKET_SIZE, IntPtr.Zero, 0, ref gUSBPacketSize, (uint)Marshal.SizeOf(gUSBPacketSize), out n, IntPtr.Zero);
                SendPacket(pv);
                for (int i = 0; i < 10; i++)
                {
                    pv = GetPacket();
                    if (pv.mPacketType == 0)
                    {
                        if (pv.mPacketID == 6)
                            break;
                    }
                    Thread.Sleep(100);
                }
            }
            else
                return false;

            return true;
        }

        public void SendPacket(Packet_t aPacket)
        {
            int size = Marshal.SizeOf(aPacket);
            int bw = 0;
            System.Threading.NativeOverlapped n = new System.Threading.NativeOverlapped();
            IntPtr intptrPacket = Marshal.AllocHGlobal(Marshal.SizeOf(aPacket));
            Marshal.StructureToPtr(aPacket, intptrPacket, true);
            NativeDefinitions.WriteFile(DevHandle, intptrPacket, size, out bw, ref n);
            // A bulk transfer whose length is an exact multiple of the endpoint packet size has no
            // short final packet, so a zero-length write marks its end. Packet_t marshals to 524
            // bytes, so with a 64-byte packet size 524 % 64 = 12 and no extra write is made.
            // gUSBPacketSize must already hold the size read in Initialize.
            if ((size % gUSBPacketSize.ToInt32()) == 0)
            {
                NativeDefinitions.WriteFile(DevHandle, IntPtr.Zero, 0, out bw, ref n);
            }
            Marshal.FreeHGlobal(intptrPacket);
        }

        public Packet_t GetPacket()
        {
            Packet_t pv = new Packet_t();
            uint pos = 0;
            List<byte> lb = new List<byte>();
            byte[] buffer;
            uint bytes_returned;
            do
            {
                buffer = new byte[GARMIN_USB_INTERRUPT_DATA_SIZE];
                bytes_returned = 0;
                IntPtr out_buffer;
                out_buffer = Marshal.AllocHGlobal((int)GARMIN_USB_INTERRUPT_DATA_SIZE);
                NativeDefinitions.DeviceIoControl(DevHandle, IOCTL_GARMIN_USB_INTERRUPT_IN, IntPtr.Zero, 0, out_buffer, GARMIN_USB_INTERRUPT_DATA_SIZE, out bytes_returned, IntPtr.Zero);
                pos += GARMIN_USB_INTERRUPT_DATA_SIZE;
                Marshal.Copy(out_buffer, buffer, 0, (int)bytes_returned);
                // The whole 64-byte array is appended even when fewer bytes came back, so the list
                // is zero-padded up to a multiple of 64. Parsing relies on mDataSize from the
                // header, not on the list length.
                lb.AddRange(buffer);
                Marshal.FreeHGlobal(out_buffer);
            }
            while (bytes_returned == GARMIN_USB_INTERRUPT_DATA_SIZE);

            pv = new Packet_t(lb.ToArray(), lb.Count);
            // For a type 0, ID 2 packet, the remaining data is drained through ReadFile in chunks
            // of up to 4096 bytes until a read returns nothing. The drained bytes are discarded,
            // and the packet returned is parsed again from the interrupt data.
            if (pv.mPacketType == 0 && pv.mPacketID == 2)
            {
                //Need to read data until getting all thats left over
                byte[] b_empty = new byte[GARMIN_USB_MAX_BUFFER_SIZE];
                uint bytes_read = 0;
                do
                {
                    NativeDefinitions.ReadFile(DevHandle, b_empty, GARMIN_USB_MAX_BUFFER_SIZE, out bytes_read, IntPtr.Zero);
                }
                while (bytes_read > 0);

                return new Packet_t(lb.ToArray(), lb.Count);
            }

            return pv;
        }

        /// <summary>
        /// Sends a type 20, ID 10 packet with data byte 50 while the handle is still open, then
        /// closes it. DevHandle keeps its old value, so Initialize must run again before any
        /// further I/O. Any exception is swallowed.
        /// </summary>
        public void StopGPS()
        {
            try
            {
                SendPacket(new Packet_t(20, 10, 1, 50));
                IntPtr hdlGarmin = NativeDefinitions.GetDeviceHandleByGuid(garmin_guid);
                NativeDefinitions.CloseHandle(hdlGarmin);
                NativeDefinitions.CloseHandle(DevHandle);
            }
            catch { }

        }

        /// <summary>
        /// Closes the current handle, runs Initialize to reopen and handshake, then sends the type
        /// 20, ID 10 packet with data byte 49. The order matters because that packet needs the
        /// reopened handle. Returns false when Initialize fails or an exception is thrown.
        /// </summary>
        public bool RestartGPS()
        {
            try
            {
                IntPtr hdlGarmin = NativeDefinitions.GetDeviceHandleByGuid(garmin_guid);
                NativeDefinitions.CloseHandle(hdlGarmin);
                NativeDefinitions.CloseHandle(DevHandle);
                if (!Initialize())
                    return false;
                SendPacket(new Packet_t(20, 10, 1, 49));
                return true;
            }
            catch
            {
                return false;
            }

        }

        #endregion


        #region Private

        private static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            // This is the standard Windows IOCTL layout: device type in bits 16-31, access in bits
            // 14-15, function in bits 2-13 and method in bits 0-1. With device type 0x22, buffered
            // method and any access, function 0x800 gives 0x222000, 0x850 gives 0x222140 and 0x851
            // gives 0x222144.
            return ((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method);
        }

        #endregion
    }

    public class NativeDefinitions
    {
        #region DefDelegates
        [Flags]
        public enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        public enum DeviceInterfaceDataFlags : uint
        {
            Active = 0x00000001,
            Default = 0x00000002,
            Removed = 0x00000004,
        }

        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,
        }

        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        [Flags]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            /// <summary>
            /// Enables subsequent open operations on an object to request read access. 
            /// Otherwise, other processes cannot open the object if they request read access. 
            /// If this flag is not specified, but the object has been opened for read access, the function fails.
            /// </summary>
            Read = 0x00000001,
            /// <summary>
            /// Enables subsequent open operations on an object to request write access. 
            /// Otherwise, other processes cannot open the object if they request write access. 
            /// If this flag is not specified, but the object has been opened for write access, the function fails.
            /// </summary>
            Write = 0x00000002,
            /// <summary>
            /// Enables subsequent open operations on an object to request delete access. 
            /// Otherwise, other processes cannot open the object if they request delete access.
            /// If this flag is not specified, but the object has been opened for delete access, the function fails.
            /// </summary>
            Delete = 0x00000004
        }

        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public int lpSecurityDescriptor;
            public int bInheritHandle;
        }

        public struct OVERLAPPED
        {
            public int Internal;
            public int InternalHigh;
            public int Offset;
            public int OffsetHigh;
            public int hEvent;
        }

        public struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        public struct SP_DEVICE_INTERFACE_DATA
        {
            public uint size;
            public Guid interfaceClassGuid;
            public DeviceInterfaceDataFlags flags;
            private UIntPtr reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
        public struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {

            // IDC_HID: the input device's data is given in the SP_DEVICE_INTERFACE_DETAIL_DATA structure, which holds the input device's path.
            // ex: \\?\hid#vid_0c45&pid_710b#7&22cb70a9&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}.
            // The DevicePath is passed to the CreateFile function to retrieve a handle to the device
            public int size;
            public char devicePath;
        }

        public struct HIDD_ATTRIBUTES
        {
            public int Size;
            public short VendorID;
            public short ProductID;
            public short VersionNumber;
        }

        #endregion

        #region SETUP_API

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(
                                                    ref Guid ClassGuid,
                                                    int Enumerator,
                                                    IntPtr hwndParent,
                                                    uint Flags);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupDiEnumDeviceInterfaces(
                                                    IntPtr hDevInfo,
                                                    IntPtr devInfo,
                                                    ref Guid interfaceClassGuid,
                                                    uint memberIndex,
                                                    ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(
                                                    IntPtr hDevInfo,
                                                    ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
                                                    IntPtr deviceInterfaceDetailData,
                                                    int deviceInterfaceDetailDataSize,
                                                    ref int requiredSize,
                                                    IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

        #endregion

        #region KERNEL_32

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode,
            IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling= true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, ref IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Int32 WriteFile(IntPtr handle, IntPtr buffer, int numBytesToWrite, out int numBytesWritten, [In] ref System.Threading.NativeOverlapped lpOverlapped);

        [DllImportAttribute("kernel32.dll", EntryPoint = "ReadFile")]
        public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        #endregion

        #region HID_API

        [DllImport("hid.dll", SetLastError = false)]
        public static extern Int32 HidD_GetAttributes(Int32 HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        #endregion

        #region Helpers

        /// <summary>
        /// Enumerates every present interface of the GUID and returns true if any device path
        /// contains both pid and vid. Returns false when no interface exists.
        /// </summary>
        public static bool CheckForDeviceByGuid(Guid dev_guid, string pid, string vid)
        {
            bool found = false;
            bool any_device = false;
            bool no_more_devices = false;
            uint mm_index = 0;
            int size_needed = 0;
            int inList = 20; //length of string lists

            string[] ar_filenames = new string[inList];

            SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
            SP_DEVICE_INTERFACE_DETAIL_DATA didd = new SP_DEVICE_INTERFACE_DETAIL_DATA();
            interfaceData.size = (uint)Marshal.SizeOf(interfaceData);

            IntPtr hInfo = SetupDiGetClassDevs(
               ref dev_guid,
               0,
               IntPtr.Zero,
               (uint)(DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE));

            do
            { // Get the device interface in this if-else
                if (!SetupDiEnumDeviceInterfaces(
                            hInfo,
                            IntPtr.Zero,
                            ref dev_guid,
                            mm_index,
                            ref interfaceData))
                {
                    no_more_devices = true;
                }
                else
                {
                    // Get required size of device_interface_detailData struct
                    SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, IntPtr.Zero, 0, ref size_needed, IntPtr.Zero);
                    didd.size = Marshal.SizeOf(didd);
                    IntPtr iPtrDidd = Marshal.AllocHGlobal(size_needed);
                    // cbSize must be the fixed size of the detail structure, a DWORD plus one
                    // character (6 with 2-byte characters), not the size of the allocated block.
                    // Otherwise SetupDiGetDeviceInterfaceDetail rejects the buffer.
                    Marshal.WriteInt32(iPtrDidd, (4 + Marshal.SystemDefaultCharSize)); // Next two lines: write necessary cbsize to passed block of memory
                    SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, iPtrDidd, size_needed, ref size_needed, IntPtr.Zero);
                    // The path string starts right after the 4-byte cbSize field.
                    IntPtr pDevicePathName = IntPtr.Add(iPtrDidd, 4);
                    string devicePath = Marshal.PtrToStringAuto(pDevicePathName);
                    ar_filenames[mm_index] = devicePath;
                    
                    any_device = true;
                    Marshal.FreeHGlobal(iPtrDidd);
                }
                mm_index++;
            }
            while (!no_more_devices);
            SetupDiDestroyDeviceInfoList(hInfo);

            if (any_device)
            {
                for (int n = 0; n < inList; n++)
                {
                    if (ar_filenames[n] == null)
                        break;

                    // Paths are upper-cased before matching, so pid and vid must be passed in
                    // upper case to be found.
                    string s = ar_filenames[n].ToUpper();

                    if (s.Contains(pid) && s.Contains(vid))
                    {
                        found = true;
                        break;
                    }
                }
            }
            else
                found = false;

            return found;
        }

        /// <summary>
        /// Opens only the first present interface of the GUID (index 0) and returns IntPtr.Zero
        /// when there is none. The caller owns the returned handle and must close it.
        /// </summary>
        public static IntPtr GetDeviceHandleByGuid(Guid dev_guid)
        {
            IntPtr retHandle;
            uint mm_index = 0;
            int size_needed = 0;
            int inList = 20; //length of string lists
            string[] ar_filenames = new string[inList];

            SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
            SP_DEVICE_INTERFACE_DETAIL_DATA didd = new SP_DEVICE_INTERFACE_DETAIL_DATA();

            interfaceData.size = (uint)Marshal.SizeOf(interfaceData);

            IntPtr hInfo = SetupDiGetClassDevs(
                  ref dev_guid,
                  0, 
                  IntPtr.Zero,
                  (uint)(DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE));

            if (!SetupDiEnumDeviceInterfaces(
                        hInfo,
                        IntPtr.Zero,
                        ref dev_guid,
                        mm_index,
                        ref interfaceData))
            {
                SetupDiDestroyDeviceInfoList(hInfo);
                return IntPtr.Zero;
            }
            else
            {
                // Get required size of device_interface_detailData struct
                SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, IntPtr.Zero, 0, ref size_needed, IntPtr.Zero);
                didd.size = Marshal.SizeOf(didd);
                IntPtr iPtrDidd = Marshal.AllocHGlobal(size_needed);
                Marshal.WriteInt32(iPtrDidd, (4 + Marshal.SystemDefaultCharSize)); // Next two lines: write necessary cbsize to passed block of memory
                SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, iPtrDidd, size_needed, ref size_needed, IntPtr.Zero);
                IntPtr pDevicePathName = IntPtr.Add(iPtrDidd, 4);
                string devicePath = Marshal.PtrToStringAuto(pDevicePathName);
                ar_filenames[mm_index] = devicePath;

                // Share mode None opens the device exclusively, so another open of the same path
                // fails while this handle stays open.
                retHandle = CreateFile(devicePath, EFileAccess.GenericWrite | EFileAccess.GenericRead, EFileShare.None, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.Normal, IntPtr.Zero);
                Marshal.FreeHGlobal(iPtrDidd);

            }
            SetupDiDestroyDeviceInfoList(hInfo);
            return retHandle;

        }

        /// <summary>
        /// Uses the same enumeration and upper-case matching as CheckForDeviceByGuid. Returns a copy
        /// of the matching path, which the caller frees with Marshal.FreeHGlobal, or IntPtr.Zero
        /// when no path contains both pid and vid.
        /// </summary>
        public static IntPtr GetFileNameByDevGuid(Guid dev_guid, string pid, string vid)
        {
            bool found = false;
            bool no_more_devices = false;
            uint mm_index = 0;
            int size_needed = 0;
            int inList = 20; //length of string lists
            IntPtr hfGarmin = IntPtr.Zero;

            string[] ar_filenames = new string[inList];

            SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
            SP_DEVICE_INTERFACE_DETAIL_DATA didd = new SP_DEVICE_INTERFACE_DETAIL_DATA();

            interfaceData.size = (uint)Marshal.SizeOf(interfaceData);

            IntPtr hInfo = SetupDiGetClassDevs(
               ref dev_guid,
               0,
               IntPtr.Zero,
               (uint)(DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE));

            do
            { // Get the device interface in this if-else
                if (!SetupDiEnumDeviceInterfaces(
                            hInfo,
                            IntPtr.Zero,
                            ref dev_guid,
                            mm_index,
                            ref interfaceData))
                {
                    no_more_devices = true;
                }
                else
                {
                    // Get required size of device_interface_detailData struct
                    SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, IntPtr.Zero, 0, ref size_needed, IntPtr.Zero);
                    didd.size = Marshal.SizeOf(didd);
                    IntPtr iPtrDidd = Marshal.AllocHGlobal(size_needed);
                    Marshal.WriteInt32(iPtrDidd, (4 + Marshal.SystemDefaultCharSize)); // Next two lines: write necessary cbsize to passed block of memory
                    SetupDiGetDeviceInterfaceDetail(hInfo, ref interfaceData, iPtrDidd, size_needed, ref size_needed, IntPtr.Zero);
                    IntPtr pDevicePathName = IntPtr.Add(iPtrDidd, 4);        
                    string devicePath = Marshal.PtrToStringAuto(pDevicePathName);
                    ar_filenames[mm_index] = devicePath;
                    found = true;

                    Marshal.FreeHGlobal(iPtrDidd);
                }

                mm_index++;
            }
            while (!no_more_devices);
            SetupDiDestroyDeviceInfoList(hInfo);

            if (found)
            {
                for (int n = 0; n < inList; n++)
                {
                    if (ar_filenames[n] == null)
                        break;

                    string s = ar_filenames[n].ToUpper();

                    if (s.Contains(pid) && s.Contains(vid))
                    {
                        hfGarmin = Marshal.StringToHGlobalAuto(ar_filenames[n]);
                        return hfGarmin;
                    }
                }
            }

            return hfGarmin;
        }
        #endregion

    }
}
