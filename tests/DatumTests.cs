/*
 * Exercises the Datum classes through their public members. Test sets are loaded from XML written
 * into a per-test temp folder. Tasks are fed message arrays built by Message and F, and the tests
 * check their charts, summaries, grades and success flags. Other tests read project info, regions
 * and handset text from XML, round-trip UDP rates through a redirected config folder, and load
 * license files. SetUp and TearDown give each test its own folder, which Write fills and TearDown
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Datum;
using Datum.Help.ViewModel;
using Datum.Project;
using Dundas.Charting.WinControl;
using NUnit.Framework;

namespace Tests
{
    [TestFixture]
    public class DatumTests
    {
        /// <summary>
        /// Fresh folder for each test; every file written through Write, or saved by UDPHelper
        /// while the config path is redirected, lands here.
        /// </summary>
        private string _folder;

        [SetUp]
        public void SetUp()
        {
            // A new Guid name keeps each test's folder apart from those of other tests and from
            // any left behind.
            _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void TearDown()
        {
            // Recursive, so the files a test wrote go with the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes the text to a file of that name in the test folder, replacing any earlier one,
        /// and returns its full path.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Shared UDP task settings used by ParsedUdpTask and the set test. The target of 500
        /// decides the grades in the summary test. The one set entry that leaves out
        /// packetSizeBytes is expected to be rejected.
        /// </summary>
        private const string UdpAttributes = "remotepath='127.0.0.1' packetSizeBytes='2500' maxSegmentSize='1000' packetInterval='100' repeats='1' target='500'";

        [Test]
        public void TestSetLoadsEveryKnownTaskAndSkipsTheOthers()
        {
            // Seven Task elements. The NO_SUCH_TYPE one and the UDP one lacking packetSizeBytes
            // are expected to be skipped, leaving five.
            string path = Write("set.xml",
                "<TestSet><TaskList name='Drive' guid='6f9619ff-8b86-d011-b42d-00cf4fc964ff' repeat='3'>" +
                "<Task type='UDP_DOWNLOAD' name='udp' " + UdpAttributes + " ipVersion='ipv6' />" +
                "<Task type='PING' name='ping' remotepath='127.0.0.1' target='100' />" +
                "<Task type='BANDWIDTH_UPLINK_UDP' name='bw' " + UdpAttributes + " />" +
                "<Task type='HTTPS_DOWNLOAD' name='https' remotepath='https://127.0.0.1/f' target='1000' />" +
                "<Task type='BANDWIDTH_UPLINK_HTTPS' name='bwh' remotepath='https://127.0.0.1/f' target='1000' />" +
                "<Task type='NO_SUCH_TYPE' name='x' />" +
                "<Task type='UDP_DOWNLOAD' name='no packet size' remotepath='127.0.0.1' packetInterval='100' repeats='1' target='500' />" +
                "</TaskList></TestSet>");

            TestSet set = new TestSet(path);

            Assert.That(set.Name, Is.EqualTo("Drive"));
            Assert.That(set.Repeat, Is.EqualTo(3));
            // The TaskList has a guid attribute, which the test expects to make the set non-local.
            Assert.That(set.isLocal(), Is.False);
            // Types come back in file order; HTTPS_DOWNLOAD yields HttpTask and
            // BANDWIDTH_UPLINK_HTTPS yields BandwidthUploadHTTPTask.
            Assert.That(set.Tasks.Select(t => t.GetType()), Is.EqualTo(new[]
            {
                typeof(UdpDownloadTask), typeof(PingTask), typeof(BandwidthUplinkUdpTask), typeof(HttpTask), typeof(Datum.Classes.BandwidthUploadHTTPTask)
            }));
            // The attribute text ipv6 yields IPv6 despite the differing case.
            Assert.That(set.Tasks[0].IPVersion, Is.EqualTo(Welsaro.Datum.Net.Connection.IPVersions.IPv6));
            // A task with no ipVersion attribute gets IPv4.
            Assert.That(set.Tasks[1].IPVersion, Is.EqualTo(Welsaro.Datum.Net.Connection.IPVersions.IPv4));
            // The expected name matches index 7 wrapping over the five tasks: 7 % 5 = 2, the third
            // task, bw.
            Assert.That(set.GetCurrentTask(7).Name, Is.EqualTo("bw"));
            // The clone is checked for the same task types, per-task IP version, Repeat and
            // locality.
            TestSet copy = set.Clone();
            Assert.That(copy.Tasks.Select(t => t.GetType()), Is.EqualTo(set.Tasks.Select(t => t.GetType())));
            Assert.That(copy.Tasks[0].IPVersion, Is.EqualTo(Welsaro.Datum.Net.Connection.IPVersions.IPv6));
            Assert.That(copy.Repeat, Is.EqualTo(3));
            Assert.That(copy.isLocal(), Is.False);
        }

        [Test]
        public void TestSetWithoutAGuidIsLocal()
        {
            // The TaskList has no guid attribute, which the test expects to make the set local.
            string text = "<TestSet><TaskList name='L'><Task type='WAIT' name='w' remotepath='' target='1' /></TaskList></TestSet>";
            string path = Write("local.xml", text);
            TestSet set = new TestSet(path);
            Assert.That(set.isLocal(), Is.True);
            Assert.That(set.Tasks.Single(), Is.TypeOf<WaitTask>());
            // loading leaves the file as it was
            Assert.That(File.ReadAllText(path), Is.EqualTo(text));
        }

        /// <summary>
        /// Parses the shared UDP attributes into a task; asserting Parse here makes a bad element
        /// fail at this point rather than inside a later assertion.
        /// </summary>
        private static UdpDownloadTask ParsedUdpTask()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Task type='UDP_DOWNLOAD' name='udp' " + UdpAttributes + " />");
            UdpDownloadTask task = new UdpDownloadTask();
            Assert.That(task.Parse(doc.DocumentElement), Is.True);
            return task;
        }

        /// <summary>
        /// Builds a 17-field message of "0" strings and puts each given value at its index. For
        /// example, Message(F(6, "0.5")) is all "0" except field 6. A later pair for the same index
        /// overwrites an earlier one, and an index outside 0 to 16 throws.
        /// </summary>
        private static string[] Message(params KeyValuePair<int, string>[] fields)
        {
            string[] strings = Enumerable.Repeat("0", 17).ToArray();
            foreach (var field in fields)
                strings[field.Key] = field.Value;
            return strings;
        }

        /// <summary>
        /// Short form of an index/value pair for Message.
        /// </summary>
        private static KeyValuePair<int, string> F(int index, string value)
        {
            return new KeyValuePair<int, string>(index, value);
        }

        [Test]
        public void UdpDownloadTaskRecordsItsCyclesAndChartsThem()
        {
            UdpDownloadTask task = ParsedUdpTask();
            FormThroughput form = new FormThroughput();
            // Ten messages for cycle 0: field 6 carries sequence / 10 (0.1 to 1.0), field 8 the
            // sequence number and field 10 the value 100 × sequence.
            for (int sequence = 1; sequence <= 10; sequence++)
                task.AddData(Message(F(6, (sequence / 10.0).ToString()), F(8, sequence.ToString()), F(10, (100 * sequence).ToString())), 0, form);

            UdpDownloadData data = task.GetDataForCycle(0);
            // 2500 bytes in 1000-byte segments is 3 packets an iteration, 100 ms apart
            Assert.That(data.idealSecs.Take(5), Is.EqualTo(new[] { 0f, 0f, 0f, 0.1f, 0.1f }));
            // The last message put 100 × 10 = 1000 in field 10.
            Assert.That(data.throughputs.Last(), Is.EqualTo(1000f));
            // Only cycle 0 was fed.
            Assert.That(task.HasChartData(0), Is.True);
            Assert.That(task.HasChartData(1), Is.False);

            // the form is updated every 10 messages
            Chart formChart = form.Controls.OfType<Chart>().Single();
            // One point per message after ten messages.
            Assert.That(formChart.Series[0].Points.Count, Is.EqualTo(10));
            Assert.That(formChart.ChartAreas[0].AxisY.Title, Does.Contain("kbps"));

            // A separate chart with one area, to show that GetChartSeriesForCycle fills the series
            // and sets the axis title by itself, apart from the form.
            Chart chart = new Chart();
            chart.ChartAreas.Add(new ChartArea());
            Series series = new Series();
            task.GetChartSeriesForCycle(chart, 0, 0, ref series);
            // The series points carry the recorded throughputs in order.
            Assert.That(series.Points.Select(p => p.Y), Is.EqualTo(data.throughputs));
            Assert.That(chart.ChartAreas[0].AxisY.Title, Does.Contain("kbps"));
        }

        [Test]
        public void UdpDownloadSummaryShowsPercentagesAndGradesTheSmallerMean()
        {
            UdpDownloadTask task = ParsedUdpTask();
            FormThroughput form = new FormThroughput();
            // Field 7 with 1000 is the base of the percentages, against 997 in field 8, 3 in field
            // 10 and 0 in field 11. Fields 13 and 14 hold the two means, 650.7 and 480.2.
            task.AddSummary(Message(F(7, "1000"), F(8, "997"), F(10, "3"), F(11, "0"), F(13, "650.7"), F(14, "480.2"), F(15, "0.9"), F(16, "2.5")), 0, form);

            Label summary = form.Controls.OfType<Label>().Single();
            Assert.That(summary.Text, Does.Contain("997 (99%)"));
            Assert.That(summary.Text, Does.Contain("Missing: 3 (1%)"));
            Assert.That(summary.Text, Does.Contain("Out of order: 0 (0%)"));
            // SummaryData keeps the smaller mean, 480.2 from field 14 against 650.7, cut to the
            // whole number 480.
            Assert.That(task.SummaryData, Is.EqualTo(new[] { 480L }));
            // 480 is below the target of 500, and rates pass only at or above it.
            Assert.That(task.GradePerformanceForCycle(0), Is.EqualTo(PerformanceGrade.enFail));
            // Cycle 1 had no summary and grades as a fail.
            Assert.That(task.GradePerformanceForCycle(1), Is.EqualTo(PerformanceGrade.enFail));
            // 500 equals the target, so it passes.
            Assert.That(task.GradePerformance(500), Is.EqualTo(PerformanceGrade.enPass));

            // with no samples, the summary adds one so the cycle still has data
            Assert.That(task.GetDataForCycle(0).throughputs, Is.EqualTo(new[] { 480f }));
        }

        [Test]
        public void UdpDownloadSuccessComesFromTheSummaryKind()
        {
            UdpDownloadTask task = ParsedUdpTask();
            // Field 7 holds the kind: "0" is expected to mean success, and "2" a failure whose
            // text is in field 8.
            task.SetSuccess(Message(F(7, "0")), 0);
            task.SetSuccess(Message(F(7, "2"), F(8, "server busy")), 1);
            // An array too short to hold field 7 records a failure with the decoding error text.
            task.SetSuccess(new[] { "too", "short" }, 2);

            Assert.That(task.GetSuccess(0), Is.True);
            Assert.That(task.GetSuccess(1), Is.False);
            Assert.That(task.GetErrorMessage(1), Is.EqualTo("server busy"));
            Assert.That(task.GetErrorMessage(2), Is.EqualTo("Error decoding messages"));
            // A cycle that never got SetSuccess reads as not successful.
            Assert.That(task.GetSuccess(5), Is.False);
            // A failed cycle grades as a fail.
            Assert.That(task.GradePerformanceForCycle(1), Is.EqualTo(PerformanceGrade.enFail));
        }

        [Test]
        public void TimesPassAtOrBelowTheirTargetAndRatesAtOrAbove()
        {
            // Both targets are 100, so the boundary shows the direction. The ms time passes at 100
            // and fails at 101, while the rate passes at 100 and fails at 99.
            Task ping = new PingTask { Target = 100 };
            Task http = new HttpDownloadTask { Target = 100 };
            Assert.That(ping.UnitsName, Is.EqualTo("ms"));
            Assert.That(ping.GradePerformance(100), Is.EqualTo(PerformanceGrade.enPass));
            Assert.That(ping.GradePerformance(101), Is.EqualTo(PerformanceGrade.enFail));
            Assert.That(http.GradePerformance(100), Is.EqualTo(PerformanceGrade.enPass));
            Assert.That(http.GradePerformance(99), Is.EqualTo(PerformanceGrade.enFail));

            // Ping accepts a null form, and two samples on cycle 0 give it chart data.
            ping.AddData(Message(F(6, "0.5"), F(10, "42")), 0, null);
            ping.AddData(Message(F(6, "1.0"), F(10, "44")), 0, null);
            // A mean of 43.4 in field 13, under the 100 ms target.
            ping.AddSummary(Message(F(13, "43.4")), 0, null);
            Assert.That(ping.HasChartData(0), Is.True);
            Assert.That(ping.GradePerformanceForCycle(0), Is.EqualTo(PerformanceGrade.enPass));
            // Kind "1" marks the cycle failed, which turns the grade to fail although the mean
            // stayed under target.
            ping.SetSuccess(Message(F(7, "1"), F(8, "timed out")), 0);
            Assert.That(ping.GetErrorMessage(0), Is.EqualTo("timed out"));
            Assert.That(ping.GradePerformanceForCycle(0), Is.EqualTo(PerformanceGrade.enFail));
        }

        [Test]
        public void UdpRatesLoadSaveAndLookUp()
        {
            Assert.That(new UDPRate(10, 110).ToString(), Is.EqualTo("100.0"));

            string configPath = App.DefaultConfigFilePath;
            // Redirects where UDPHelper saves and loads, so the test writes only in its own
            // folder; the finally restores the old path for other tests.
            App.DefaultConfigFilePath = _folder;
            try
            {
                UDPHelper helper = new UDPHelper();
                // Saved with the rate named 500.0 first, yet expected to load with 10.0 first.
                helper.SaveRatesToFile(new List<UDPRate> { new UDPRate(10, 622), new UDPRate(100, 110) });
                helper.Load();

                Assert.That(helper.UDPRates.Select(r => r.ToString()), Is.EqualTo(new[] { "10.0", "500.0" }));
                Assert.That(helper.RateFromName("500.0").PayloadSize, Is.EqualTo(622));
                // An unknown name throws rather than returning null.
                Assert.Throws<KeyNotFoundException>(() => helper.RateFromName("1.0"));
            }
            finally
            {
                App.DefaultConfigFilePath = configPath;
            }

            // the shipped presets load, none two with the same rate text
            new UDPHelper().Load();
        }

        [Test]
        public void ProjectInfoReadsAProjectAndRefusesABadOne()
        {
            XmlDocument doc = new XmlDocument();
            // No dateActive attribute is present, and dateCreated is month-first text.
            doc.LoadXml("<P id='6f9619ff-8b86-d011-b42d-00cf4fc964ff' name='Drive' ownerID='6f9619ff-8b86-d011-b42d-00cf4fc964fe' ownerName='Ann' status='Active' dateCreated='3/1/2026' />");
            // dates are read as en-US whatever the thread's culture, which stays as it was
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            ProjectInfo info;
            try
            {
                info = new ProjectInfo(doc.DocumentElement);
                Assert.That(Thread.CurrentThread.CurrentCulture.Name, Is.EqualTo("de-DE"));
            }
            finally
            {
                // Restored in finally so a throwing constructor cannot leave de-DE in place for
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.That(info.Name, Is.EqualTo("Drive"));
            Assert.That(info.DateCreated, Is.EqualTo(new DateTime(2026, 3, 1)));
            // A missing dateActive gives DateTime.MinValue.
            Assert.That(info.DateActive, Is.EqualTo(DateTime.MinValue));

            doc.DocumentElement.SetAttribute("dateActive", "not a date");
            // A bad date becomes an ArgumentException whose message quotes the project name and
            // includes the owner name, with the parse error kept as InnerException.
            ArgumentException e = Assert.Throws<ArgumentException>(() => new ProjectInfo(doc.DocumentElement));
            Assert.That(e.Message, Does.Contain("\"Drive\"").And.Contain("Ann"));
            Assert.That(e.InnerException.Message, Is.EqualTo("Date parse exception"));

            // A null element also throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ProjectInfo(null));
        }

        [Test]
        public void RegionsAndTheirMarketsAreRead()
        {
            XmlDocument doc = new XmlDocument();
            // Regions sit under DocumentElement/Projects/Project/TestConditions/Regions. South has
            // no Markets element and is still expected in the result.
            doc.LoadXml("<DocumentElement><Projects><Project><TestConditions><Regions>" +
                "<Region Id='1' Name='North'><Markets><Market Id='11' Name='Oslo' /><Market Id='12' Name='Bergen' /></Markets></Region>" +
                "<Region Id='2' Name='South' />" +
                "</Regions></TestConditions></Project></Projects></DocumentElement>");
            XmlDocument root = new XmlDocument();
            // GetRegions takes a whole XmlDocument, so the element is imported into a new document
            // as its root.
            root.AppendChild(root.ImportNode(doc.DocumentElement, true));

            List<Region> regions = Region.GetRegions(root);
            Assert.That(regions.Select(r => r.Name), Is.EqualTo(new[] { "North", "South" }));
            // Market Id attributes are read as integers, in document order.
            Assert.That(regions[0].Markets.Select(m => m.ID), Is.EqualTo(new[] { 11, 12 }));

            ((XmlElement)root.SelectSingleNode("//Region")).SetAttribute("Id", "x");
            // A non-numeric Id makes GetRegions throw ProjectException, whose type is looked up by
            // name in the assembly holding Region.
            Assert.That(() => Region.GetRegions(root), Throws.TypeOf(typeof(Region).Assembly.GetType("Datum.Project.ProjectException")));
        }

        [Test]
        public void HandsetTextShowsTheVersionsItHas()
        {
            // The id is followed by padding spaces and then the software and hardware versions. A
            // null hardware version drops the HW part but keeps the separator. An empty hardware
            // version with a null software version leaves the bare id, and ToString always gives
            // the id alone.
            Assert.That(new ProjectHandset(Guid.Empty, "351", "A", "1.2").IdentificationString, Is.EqualTo("351     (SW: 1.2; HW: A)"));
            Assert.That(new ProjectHandset(Guid.Empty, "351", null, "1.2").IdentificationString, Is.EqualTo("351     (SW: 1.2; )"));
            Assert.That(new ProjectHandset(Guid.Empty, "351", "", null).IdentificationString, Is.EqualTo("351"));
            Assert.That(new ProjectHandset(Guid.Empty, "351", "A", "1.2").ToString(), Is.EqualTo("351"));
        }

        [Test]
        public void LicenseViewModelShowsRtfAsTextAndOtherFilesAsTheyAre()
        {
            // An .rtf file is turned into plain text, and a null title gives the default
            // DisplayName.
            LicenseFileWindowViewModel rtf = new LicenseFileWindowViewModel(Write("l.rtf", @"{\rtf1\ansi Terms \b here\b0\par}"), null);
            Assert.That(rtf.LicenseFileText.Trim(), Is.EqualTo("Terms here"));
            Assert.That(rtf.DisplayName, Is.EqualTo("License Information"));

            // Other extensions are shown verbatim even when the text looks like RTF, and a given
            // title is used as DisplayName.
            LicenseFileWindowViewModel text = new LicenseFileWindowViewModel(Write("l.txt", @"{\rtf1 raw}"), "Other");
            Assert.That(text.LicenseFileText, Is.EqualTo(@"{\rtf1 raw}"));
            Assert.That(text.DisplayName, Is.EqualTo("Other"));
        }
    }
}
