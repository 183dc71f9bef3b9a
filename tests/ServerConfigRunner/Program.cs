using System;
using System.Collections.Generic;
using System.Linq;
using Datum;
using Welsaro.Datum.Net.Connection;

namespace Tests
{
    /// <summary>
    /// Runs one TestSetServerConfig call for ServerConfigTests, in a process of its own: under Mono,
    /// Datum's settings come from the config file of the entry assembly, which the test writes.
    ///   Tests.ServerConfigRunner.exe FOLDER path [reset] | defaults IPv4=True,IPv6=False
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            App.DefaultConfigFilePath = args[0];
            TestSetServerConfig config = new TestSetServerConfig(new RegServerMgr());
            if (args[1] == "path")
            {
                if (args.Length > 2)
                    App.settings.ServerCfgFileSpecUpToDate = false;
                Console.WriteLine("RESULT=" + config.RetrieveTestSetConfigPath());
            }
            else
            {
                Dictionary<IPVersions, bool> versions = args[2].Split(',').Select(v => v.Split('='))
                    .ToDictionary(v => (IPVersions)Enum.Parse(typeof(IPVersions), v[0]), v => bool.Parse(v[1]));
                Console.WriteLine("RESULT=" + config.RetrieveAllPossibilitiesForDefaultServers(versions));
            }
        }
    }
}
