/*
 * Builds the test-set server configuration XML by asking a directory server for the configuration
 * of each media server held by the RegServerMgr given at construction, which also turns
 * directory-server error elements into exceptions. RetrieveAllPossibilitiesForDefaultServers
 * merges each server's configuration, or a default template with the server name filled in, into
 * one saved document and returns its path. RetrieveTestSetConfigPath either reuses the existing
 * TestSetServerConfig.xml, copies a bundled lab file over it, or rebuilds it from every server's
 * Server elements. While it works, a progress dialog runs on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Datum.Properties;
using System.IO;
using Welsaro.Datum.Utils;
using Welsaro.Datum.Net.Connection;
using Datum.Classes.Utilities;
using System.Windows.Forms;
using System.Threading;
using Welsaro.Components.Forms.Progress;

namespace Datum
{
    class TestSetServerConfig
    {
        private RegServerMgr regServerMgr;
        /// <summary>
        /// These names are parsed case-insensitively into IPVersions, so they must match that
        /// enum's member names.
        /// </summary>
        private const string IPv4 = "IPv4";
        private const string IPv6 = "IPv6";
        private const string IPv6Pref = "IPv6Pref";

        public TestSetServerConfig(RegServerMgr rsMgr)
        {
            regServerMgr = rsMgr;
        }

        /// <exception cref="System.Exception">Thrown when Directory Server address is null or empty</exception>
        private XDocument GetServerConfigFromDirectoryServer(string mediaServerName)
        {
            Settings settings = new Settings();
            if (string.IsNullOrEmpty(settings.DirectoryServerAddress))
                throw new Exception("Empty or null DirectoryServerAddress");

            // The URL is built by plain concatenation, so DirectoryServerAddress must already end
            // with a separator; for server "srv1" the request ends in "Servers/srv1/Config".
            var serverInfo = XDocument.Load(settings.DirectoryServerAddress + "Servers/" + mediaServerName + "/Config");
            XmlReader reader = serverInfo.CreateReader();
            reader.Settings.CheckCharacters = true;
            // Elements are read in document order, and the first one named
            // DatumServerConfiguration or error decides the outcome. Any other element, such as an
            // enclosing root, is passed over.
            while (reader.Read())
            {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element)
                    if (reader.Name == "DatumServerConfiguration")
                        return serverInfo;
                    else if (reader.Name == "error")
                        throw (regServerMgr.CreateExceptionFromXmlReader(reader));
            }
            // Reached only when the response holds neither a configuration element nor an error
            // element.
            throw new Exception("Invalid Configuration Information returned from Directory Server");

        }
        /// <summary>
        /// Returns the path of the merged file, or an empty string when no server gave a usable
        /// configuration or the setup steps failed. A version missing from dynamicIpTypes throws
        /// KeyNotFoundException, which the per-server catch logs before skipping that server.
        /// </summary>
        public string RetrieveAllPossibilitiesForDefaultServers(Dictionary<IPVersions, bool> dynamicIpTypes)
        {
            int iServer = 0;
            string configFile = "";
            XDocument destDoc = null;
            try
            {
                Datum.Properties.Settings ds = new Datum.Properties.Settings();

                // Lab mode, whether 5G, plain or from an activation code containing "datumlab",
                // suppresses the prompt and goes straight to default settings for a server whose
                // configuration fails.
                bool datumLabEnabled = false;

                if (ds.EnableDatumLab5G)
                {
                    datumLabEnabled = true;
                }
                else if (ds.EnableDatumLab || ds.CustomerActivationCode.ToLower().Contains("datumlab"))
                {
                    datumLabEnabled = true;
                }

                string fileName = "PossibleDefaultServerConfigs.xml";
                string filePath = Path.Combine(App.DefaultConfigFilePath, fileName);
                try
                {
                    // The previous result is removed first, so an empty return never leaves an old
                    // file that looks current. A delete failure is only logged.
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveAllPossibilitiesForDefaultServers()-Exception when deleting possible default server configs file: " + ex);
                }
                bool foundServerCfgFile = false;
                XDocument saveDestDoc = new XDocument();
                while (iServer < regServerMgr.RegServers.Count)
                {
                    bool serverCfgFound = false;
                    string ipType = IPv4;
                    MediaServer mediaServer;

                    try
                    {
                        mediaServer = regServerMgr.RegServers[iServer];
                        if (mediaServer.Name.Contains("-ipv6."))
                            ipType = IPv6;
                        else if (mediaServer.Name.Contains("-ipv46."))
                            ipType = IPv6Pref;
                        // The server name picks the version: "x-ipv6.y" gives IPv6, "x-ipv46.y"
                        // gives IPv6Pref, anything else IPv4. Servers whose version is switched
                        // off are skipped.
                        IPVersions version = (IPVersions)Enum.Parse(typeof(IPVersions), ipType, true);
                        if (!dynamicIpTypes[version])
                        {
                            iServer++;
                            continue;
                        }
                        destDoc = null;
                        serverCfgFound = false;
                        try
                        {
                            destDoc = GetServerConfigFromDirectoryServer(mediaServer.Name);
                            serverCfgFound = true;
                        }
                        catch (Exception ex)
                        {
                            DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveAllPossibilitiesForDefaultServers()-Exception: " + ex);
                        }
                        if (!serverCfgFound)
                        {
                            // Outside lab mode the user decides; answering No skips this server
                            // without trying the default template.
                            if (!datumLabEnabled)
                                if (MessageBox.Show(String.Format("Error retrieving configuration file information for {0}.\n\nWould you like to continue to use this server with default settings?\nWARNING: Not all servers support default settings.\n\nSelect 'No' to continue to the next configured server.", mediaServer.Name),
                                        "Error Retrieving Configuration File", MessageBoxButtons.YesNo) == DialogResult.No)
                                {
                                    iServer++;
                                    continue;
                                }
                            //Either Datum Lab mode enabled or user said okay to use default settings. Proceed with default settings
                            try
                            {
                                // The directory server's "default" configuration is tried first,
                                // then the local default.xml. If neither exists, destDoc stays
                                // null and the loop below throws.
                                destDoc = GetServerConfigFromDirectoryServer("default");
                            }
                            catch
                            {
                                if (File.Exists(Path.Combine(App.DefaultConfigFilePath, "default.xml")))
                                    destDoc = XDocument.Load(Path.Combine(App.DefaultConfigFilePath, "default.xml"));
                            }
                            try
                            {
                                // The template must be rooted at DatumServerConfigurations. Each
                                // Server address has "##address##" replaced with the media server
                                // name. Any failure becomes a layout exception, which the
                                // per-server catch logs before moving on.
                                foreach (XElement descendant in destDoc.Element("DatumServerConfigurations").Element("DatumServerConfiguration").Elements("Server"))
                                {
                                    descendant.Attribute("address").Value = descendant.Attribute("address").Value.Replace("##address##", mediaServer.Name);
                                }
                            }
                            catch
                            {
                                throw new Exception("Problem with Configuration File layout for default settings");
                            }
                            serverCfgFound = true;
                        }
                        if (serverCfgFound)
                        {
                            // Each configuration is tagged with its media server name so the
                            // entries in the merged file can be told apart.
                            foreach (XElement config in destDoc.Descendants("DatumServerConfiguration"))
                            {
                                config.SetAttributeValue("address", mediaServer.Name);
                            }
                            // The first document found becomes the merge target, and the root
                            // children of later ones are appended to it, so server order is kept.
                            if (foundServerCfgFile)
                                saveDestDoc.Root.Add(destDoc.Root.Elements());
                            else
                            {
                                saveDestDoc = destDoc;
                                foundServerCfgFile = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveAllPossibilitiesForDefaultServers()-Exception: " + ex);
                    }
                    iServer++;
                }
                if (foundServerCfgFile)
                {
                    FileUtils.SaveToDatumFolder(saveDestDoc, filePath);
                    configFile = filePath;
                }
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveAllPossibilitiesForDefaultServers()-Exception: " + ex);
            }
            return configFile;
        }
        /// <summary>
        /// On success, and also after any exception, this returns the configuration folder rather
        /// than the file path. It returns an empty string only when nothing was fetched and no
        /// earlier file exists.
        /// </summary>
        public string RetrieveTestSetConfigPath()
        {
            int iServer = 0;
            string configFile = "";
            var destinationElements = new List<XElement>();
            ProgressWindow progressDialog = new ProgressWindow("Umetrix Data", "Updating Server Configuration File", true, false);
            // ShowDialog blocks the pool thread, not the caller. The finally block closes the
            // dialog on every exit path, including the early return.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ShowProgressDialog), progressDialog);

            try
            {
                string path = Path.Combine(App.DefaultConfigFilePath, "TestSetServerConfig.xml");
                // An existing file is reused when it is flagged up to date or when no directory
                // server is configured to refresh it.
                if ((App.settings.ServerCfgFileSpecUpToDate) || (string.IsNullOrEmpty(App.settings.DirectoryServerAddress)))
                {
                    if (File.Exists(path))
                        return App.DefaultConfigFilePath;
                }

                string copyFileName = "";
                Datum.Properties.Settings ds = new Datum.Properties.Settings();
                bool standingCfgFile = false;
                // 5G lab mode takes precedence over 4G; for 4G, EnableHttps picks the HTTPS
                // variant. A copied file skips the server loop and leaves the up-to-date flag
                // unchanged.
                if (ds.EnableDatumLab5G)
                {
                    standingCfgFile = true;
                    copyFileName = "TestSetServerConfig5G.xml";
                }
                else if (ds.EnableDatumLab || ds.CustomerActivationCode.ToLower().Contains("datumlab"))
                {
                    standingCfgFile = true;
                    if (ds.EnableHttps)
                        copyFileName = "TestSetServerConfig4GHttps.xml";
                    else
                        copyFileName = "TestSetServerConfig4G.xml";
                }

                if (standingCfgFile)
                {
                    File.Copy(Path.Combine(App.DefaultConfigFilePath, copyFileName), path, true);
                    configFile = App.DefaultConfigFilePath;
                }

                while (!standingCfgFile && iServer < regServerMgr.RegServers.Count)
                {
                    try
                    {
                        MediaServer mediaServer = regServerMgr.RegServers[iServer];
                        // Elements("DatumServerConfigurations") on the document selects its root.
                        // Each Server element is stamped with the IP version of the media server
                        // it came from. A server that fails is logged and skipped.
                        foreach (XElement config in GetServerConfigFromDirectoryServer(mediaServer.Name).Elements("DatumServerConfigurations").Elements("DatumServerConfiguration").Elements("Server"))
                        {
                            config.SetAttributeValue("ipVersion", mediaServer.IPVersion);
                            destinationElements.Add(config);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveTestSetConfigPath()-Exception: " + ex);
                    }
                    iServer++;
                }
                if (!standingCfgFile)
                {
                    if (destinationElements.Count > 0)
                    {
                        // Server elements from all servers end up under a single
                        // DatumServerConfiguration.
                        XDocument destDoc = new XDocument(new XElement("DatumServerConfigurations", new XElement("DatumServerConfiguration", destinationElements)));

                        destDoc.Save(path);
                        // Setting the flag lets later calls reuse this file without querying the
                        // directory server again.
                        App.settings.ServerCfgFileSpecUpToDate = true;
                        App.SaveSettings();
                        configFile = App.DefaultConfigFilePath;
                    }
                    else if (File.Exists(path))
                        configFile = App.DefaultConfigFilePath;
                }
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(GetType(), LogLevel.Error, "RetrieveTestSetConfigPath()-Exception: " + ex);
                // After an error the folder is still returned, whether or not the file exists.
                configFile = App.DefaultConfigFilePath;
            }
            finally
            {
                progressDialog.End();
            }

            return configFile;
        }
        private void ShowProgressDialog(object prgDlg)
        {
            ((ProgressWindow)prgDlg).ShowDialog();
        }

    }
}
