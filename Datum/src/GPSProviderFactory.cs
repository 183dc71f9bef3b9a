/*
 * Builds one instance of each of two GPS provider classes and returns those that report a
 * connected device, in creation order. The list is empty when neither does.
 */
using System.Collections.Generic;
using Welsaro.Datum.Utils;
using GarminGPS = Welsaro.Components.GarminGPS18.GarminGPS18;

namespace Datum
{
    public class GPSProviderFactory
    {
        public static List<IGPSProvider> GetProvider()
        {
            List<IGPSProvider> providers = new List<IGPSProvider>();
            providers.Add(new GarminGPS());
            providers.Add(new DeLormeGPS());

            List<IGPSProvider> devicesPresent = new List<IGPSProvider>();
            // Every call creates fresh provider objects and probes each of them, so callers should
            // keep the returned list instead of calling this repeatedly.
            foreach (IGPSProvider provider in providers)
            {
                if (provider.IsDevicePresent())
                    devicesPresent.Add(provider);
            }
            return devicesPresent;
        }
    }
}
