/*
 * Describes UDP traffic rates as a packet interval in milliseconds plus a payload size, reads and
 * writes them in UDPRates.xml, and looks them up by their formatted rate text. Load must run
 * before UDPRates or RateFromName are used. It fills the name lookup and then sorts the list in
 * ascending order of rate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace Datum
{
    class UDPRate
    {
        private long _payloadSize;
        private int _packetInterval;

        public UDPRate(int packetInterval, long payloadSize)
        {
            _payloadSize = payloadSize;
            _packetInterval = packetInterval;
        }
        public long PayloadSize
        {
            get { return _payloadSize; }
            set { _payloadSize = value; }
        }
        public int PacketInterval
        {
            get { return _packetInterval; }
            set { _packetInterval = value; }
        }
        public double Rate
        {
            // Adds 18 bytes of per-packet overhead to the payload and divides by 128, which
            // converts bytes to kilobits, and then by the interval in seconds. For example, a
            // 110-byte payload every 20 ms gives 128/128/0.02 = 50.0.
            get { return (18 + _payloadSize) / 128.0 / (_packetInterval / 1000.0); }
        }
        public override string ToString()
        {
            // The one-decimal text with group separators also serves as the lookup key, so it
            // follows the current culture.
            return Convert.ToDecimal(Rate).ToString("N1");
        }
    }

    class UDPHelper
    {
        private List<UDPRate> _udpRates;
        private Dictionary<string, UDPRate> _udpRatesByName = new Dictionary<string, UDPRate>();


        public UDPHelper()
        {
        }
        public void Load()
        {
            _udpRates = LoadRatesFromFile();
            foreach (UDPRate rate in _udpRates)
            {
                // Two rates that format to the same text make Add throw ArgumentException.
                _udpRatesByName.Add(rate.ToString(), rate);
            }
            UDPRateComparer udComp = new UDPRateComparer();
            // Sorting happens after indexing, and it reorders only the list.
            _udpRates.Sort(udComp);
        }
        public List<UDPRate> LoadRatesFromFile()
        {
            List<UDPRate> rateList = new List<UDPRate>();
            rateList.Clear();

            string configFile = System.IO.Path.Combine(App.DefaultConfigFilePath, "UDPRates.xml");
            XmlDataDocument configXML = new XmlDataDocument();
            configXML.Load(configFile);

            foreach (XmlNode rateNode in configXML.SelectNodes("UDPRates/UDPRate"))
            {
                XmlElement rateElement = (XmlElement)rateNode;
                // A missing attribute yields an empty string, which makes Convert.ToInt32 throw
                // FormatException.
                int intPacketInterval = Convert.ToInt32(rateElement.GetAttribute("packetInterval"));
                int intPayloadSize = Convert.ToInt32(rateElement.GetAttribute("payloadSizeBytes"));
                
                rateList.Add(new UDPRate(intPacketInterval, intPayloadSize));
            }

            return rateList;
        }
        /// <summary>
        /// Overwrites UDPRates.xml with the rates in list order, using the same element and
        /// attribute names that LoadRatesFromFile reads.
        /// </summary>
        public void SaveRatesToFile(List<UDPRate> rateList)
        {
            // Creates a blank XML document
            XmlDocument xmlDoc = new XmlDataDocument();
            XmlElement elementRoot = xmlDoc.CreateElement("UDPRates");
            xmlDoc.AppendChild(elementRoot);

            foreach (UDPRate rate in rateList)
            {
                XmlElement newBandElement = xmlDoc.CreateElement("UDPRate");
                newBandElement.SetAttribute("packetInterval", Convert.ToString(rate.PacketInterval));
                newBandElement.SetAttribute("payloadSizeBytes", Convert.ToString(rate.PayloadSize));
                elementRoot.AppendChild(newBandElement);
            }

            string configFile = System.IO.Path.Combine(App.DefaultConfigFilePath, "UDPRates.xml");
            xmlDoc.Save(configFile);
        }

        public List<UDPRate> UDPRates
        {
            get
            {
                return _udpRates;
            }
        }

        public UDPRate RateFromName(string name)
        {
            // The name must match UDPRate.ToString output exactly, otherwise KeyNotFoundException
            // is thrown.
            return _udpRatesByName[name];
        }

    }
    class UDPRateComparer : IComparer<UDPRate>
    {
        #region IComparer Members

        public int Compare(UDPRate x, UDPRate y)
        {
            // Math.Sign turns the double difference into -1, 0 or 1, so close rates are not
            // truncated to zero as an integer cast would do.
            return Math.Sign(x.Rate - y.Rate);
        }

        #endregion
    }
}
