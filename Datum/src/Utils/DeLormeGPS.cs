using System;
using Welsaro.Components.GarminGPS18;

namespace Welsaro.Datum.Utils
{
    /// <summary>
    /// A DeLorme receiver: present when a HID interface's device path holds DeLorme's USB vendor
    /// id.
    /// </summary>
    public class DeLormeGPS : IGPSProvider
    {
        private static readonly Guid HidInterfaceGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

        public bool IsDevicePresent()
        {
            return NativeDefinitions.CheckForDeviceByGuid(HidInterfaceGuid, "", "VID_1163");
        }
    }
}
