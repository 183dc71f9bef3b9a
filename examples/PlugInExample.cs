using System;
using System.Linq;
using Welsaro.Components.PlugIns;
using Welsaro.Datum.Utils;

namespace Examples
{
    /// <summary>
    /// Resolves GPS providers by the names the config's unity section maps: Examples.exe plugins NAME...
    /// </summary>
    static class PlugInExample
    {
        public static void Run(string[] args)
        {
            ComponentProvider.UniqueInstance.Load("unity");
            foreach (string name in args.Skip(1))
            {
                IGPSProvider gps = (IGPSProvider)ComponentProvider.UniqueInstance.GetComponent<IGPSProvider>(name);
                if (gps == null)
                    Console.WriteLine("{0}: not registered", name);
                else
                    Console.WriteLine("{0}: {1}, device present: {2}", name, gps.GetType().FullName, gps.IsDevicePresent());
            }
        }
    }
}
