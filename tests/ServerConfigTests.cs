/*
 * Checks how TestSetServerConfig builds its files against a directory service started on a free
 * loopback port. SetUp copies the default config folder into a temp folder. Run writes the
 * runner's config file with the case's settings, runs the runner under mono with that folder and
 * returns the text after RESULT=. The tests then read the XML files the runner saved. Two tests
 * call RegServerMgr and ProgressWindow directly in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Datum;
using NUnit.Framework;
using StandIns;
using Welsaro.Components.Forms.Progress;

namespace Tests
{
    /// <summary>
    /// TestSetServerConfig against the directory-service stand-in. Datum's settings come from the
    /// program's config file, so each run happens in Tests.ServerConfigRunner.exe, with a config
    /// file holding the settings of that case.
    /// </summary>
    [TestFixture]
    public class ServerConfigTests
    {
        /// <summary>
        /// Serves the replies the runner fetches from _address and is stopped in TearDown.
        /// </summary>
        private DirectoryServiceStandIn _service;
        private string _address;
        private string _folder;

        [SetUp]
        public void SetUp()
        {
            // A free port picked just before the service starts on it.
            int port = Ports.FreeTcpPort();
            _address = "http://127.0.0.1:" + port + "/";
            _service = new DirectoryServiceStandIn(port, DirectoryServiceStandIn.DefaultFolder);
            _service.Start();
            _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_folder);
            // Copies the bundled files, such as the lab XML files compared later, so each runner
            // writes into a folder of its own.
            foreach (string file in Directory.GetFiles(App.DefaultConfigFilePath))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
        }

        [TearDown]
        public void TearDown()
        {
            // The service is stopped before the folder is deleted.
            _service.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the call in Tests.ServerConfigRunner.exe, whose config file holds this case's
        /// settings, and returns the path the call returned.
        /// </summary>
        private string Run(string call, bool lab5G = false, bool lab = false, bool https = false)
        {
            // The runner is expected beside the test assembly.
            string runner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.ServerConfigRunner.exe");
            // Builds one applicationSettings entry; bool values are written as True or False by
            // their ToString.
            Func<string, object, XElement> setting = (name, value) => new XElement("setting", new XAttribute("name", name), new XAttribute("serializeAs", "String"), new XElement("value", value));
            // Overwrites the runner's .config file on each call, so every Run sees only the
            // settings passed to it.
            new XElement("configuration",
                new XElement("configSections",
                    new XElement("sectionGroup", new XAttribute("name", "applicationSettings"), new XAttribute("type", typeof(System.Configuration.ApplicationSettingsGroup).AssemblyQualifiedName),
                        new XElement("section", new XAttribute("name", "Datum.Properties.Settings"), new XAttribute("type", typeof(System.Configuration.ClientSettingsSection).AssemblyQualifiedName)))),
                new XElement("applicationSettings", new XElement("Datum.Properties.Settings",
                    setting("DirectoryServerAddress", _address), setting("EnableDatumLab5G", lab5G), setting("EnableDatumLab", lab),
                    setting("EnableHttps", https), setting("CustomerActivationCode", "")))).Save(runner + ".config");

            // Only the runner and folder are quoted, and the call text adds its words as further
            // arguments: "path reset" becomes args[1] path and args[2] reset.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + runner + "\" \"" + _folder + "\" " + call) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Output is read to its end before WaitForExit, so a full output pipe cannot stall
                // the child while this side waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Without a RESULT line, the whole output is shown as the failure message.
                Assert.That(output, Does.Contain("RESULT="), output);
                // Skips the seven characters of "RESULT=" and keeps the rest of that line, so
                // "RESULT=/tmp/x\n" gives /tmp/x.
                return output.Substring(output.IndexOf("RESULT=") + 7).Split('\n')[0].Trim();
            }
        }

        private XElement Saved(string name)
        {
            return XElement.Load(Path.Combine(_folder, name));
        }

        [Test]
        public void ConfigPathMergesEveryServersElementsTaggedWithItsIpVersion()
        {
            // The reset argument makes the runner clear the up-to-date setting before asking for
            // the path.
            Assert.That(Run("path reset"), Is.EqualTo(_folder));

            List<XElement> servers = Saved("TestSetServerConfig.xml").Element("DatumServerConfiguration").Elements("Server").ToList();
            Assert.That(servers.Select(s => (string)s.Attribute("address") + " " + (string)s.Attribute("ipVersion")).Distinct(), Is.EqualTo(new[]
            {
                "media1.datum.test IPv4", "media2-ipv6.datum.test IPv6", "media3-ipv46.datum.test IPv6Pref"
            }));
            // There are six Server elements in all but only three distinct address and version
            // pairs, so entries repeat.
            Assert.That(servers.Count, Is.EqualTo(6));
        }

        [Test]
        public void AnExistingFileIsReusedOnceItIsUpToDate()
        {
            Run("path reset");
            string path = Path.Combine(_folder, "TestSetServerConfig.xml");
            // Replaces the built file with marker text to tell a rebuild from a reuse.
            File.WriteAllText(path, "<DatumServerConfigurations />");

            // the first run saved the up-to-date flag
            Assert.That(Run("path"), Is.EqualTo(_folder));
            Assert.That(File.ReadAllText(path), Is.EqualTo("<DatumServerConfigurations />"));
        }

        [Test]
        public void LabModesCopyTheirBundledFile()
        {
            string path = Path.Combine(_folder, "TestSetServerConfig.xml");
            // Each lab flag, run with reset, selects its own bundled file: 5G, 4G with https, then
            // plain 4G.
            Run("path reset", lab5G: true);
            Assert.That(File.ReadAllText(path), Is.EqualTo(File.ReadAllText(Path.Combine(_folder, "TestSetServerConfig5G.xml"))));
            Run("path reset", lab: true, https: true);
            Assert.That(File.ReadAllText(path), Is.EqualTo(File.ReadAllText(Path.Combine(_folder, "TestSetServerConfig4GHttps.xml"))));
            Run("path reset", lab: true);
            Assert.That(File.ReadAllText(path), Is.EqualTo(File.ReadAllText(Path.Combine(_folder, "TestSetServerConfig4G.xml"))));
        }

        [Test]
        public void DefaultServerConfigsHoldOnePerWantedServerAndTheDefaultTemplateForAnUnknownOne()
        {
            // Lab mode with IPv4 wanted and IPv6 not.
            string result = Run("defaults IPv4=True,IPv6=False", lab: true);

            Assert.That(result, Is.EqualTo(Path.Combine(_folder, "PossibleDefaultServerConfigs.xml")));
            List<XElement> configs = Saved("PossibleDefaultServerConfigs.xml").Elements("DatumServerConfiguration").ToList();
            // IPv6 is not wanted and IPv6Pref not listed: only the two IPv4 servers are there
            Assert.That(configs.Select(c => (string)c.Attribute("address")), Is.EqualTo(new[] { "media1.datum.test", "media4.datum.test" }));
            // The second config's Server elements all point at that config's own address.
            Assert.That(configs[1].Elements("Server").Select(s => (string)s.Attribute("address")).Distinct(), Is.EqualTo(new[] { "media4.datum.test" }));
        }

        [Test]
        public void AnErrorReplyBecomesTheExceptionRegServerMgrMakes()
        {
            // Fetches the error reply for an unknown server straight from the service, and moves
            // the reader onto its root element before handing it over.
            XmlReader reply = XDocument.Load(_address + "Servers/unknown.datum.test/Config").CreateReader();
            reply.MoveToContent();
            Exception e = new RegServerMgr().CreateExceptionFromXmlReader(reply);
            Assert.That(e.Message, Does.Contain("no configuration is held for unknown.datum.test"));
        }

        [Test]
        public void ProgressWindowClosesWhetherEndComesBeforeOrAfterItIsUp()
        {
            // -1 ends before the dialog is shown, 0 right after its thread starts and 500 after a
            // pause, covering End before, during and after the window comes up.
            foreach (int endAfterMs in new[] { -1, 0, 500 })
            {
                ProgressWindow window = new ProgressWindow("Umetrix Data", "Working", true, false);
                if (endAfterMs < 0)
                    window.End();
                // ShowDialog blocks its own thread until the window closes.
                Thread shown = new Thread(() => window.ShowDialog());
                shown.Start();
                if (endAfterMs >= 0)
                {
                    Thread.Sleep(endAfterMs);
                    window.End();
                }
                // If End did not close the window within 5 seconds, the join fails and the message
                // names the case.
                Assert.That(shown.Join(5000), Is.True, "End after " + endAfterMs + " ms");
            }
        }
    }
}
