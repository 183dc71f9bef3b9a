using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Datum.Properties;
using Welsaro.Datum.Net.Connection;
using Welsaro.Datum.Utils;

namespace Datum
{
    /// <summary>
    /// A server registered with the directory service.
    /// </summary>
    public class MediaServer
    {
        public string Name { get; set; }
        public IPVersions IPVersion { get; set; }
    }

    /// <summary>
    /// The registered servers, as the directory service lists them at
    /// DirectoryServerAddress + "Servers": &lt;Servers&gt;&lt;Server name="" ipVersion=""/&gt;...
    /// </summary>
    public class RegServerMgr
    {
        public List<MediaServer> RegServers = new List<MediaServer>();

        public RegServerMgr()
        {
            string address = new Settings().DirectoryServerAddress;
            if (string.IsNullOrEmpty(address))
                return;
            try
            {
                XDocument servers = XDocument.Load(address + "Servers");
                foreach (XElement server in servers.Root.Elements("Server"))
                {
                    RegServers.Add(new MediaServer
                    {
                        Name = (string)server.Attribute("name"),
                        IPVersion = (IPVersions)Enum.Parse(typeof(IPVersions), (string)server.Attribute("ipVersion") ?? "IPv4", true)
                    });
                }
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "RegServerMgr()-Exception: " + ex);
            }
        }

        /// <summary>
        /// The exception that the directory service's &lt;error&gt; element, where the reader
        /// stands, describes.
        /// </summary>
        public Exception CreateExceptionFromXmlReader(XmlReader reader)
        {
            return new Exception("Directory service error: " + reader.ReadElementContentAsString());
        }
    }
}
