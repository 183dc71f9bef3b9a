/*
 * Checks the logging wrappers, the plug-in provider and the examples program. The logging tests
 * attach log4net's MemoryAppender and compare the captured events. The provider test loads two
 * config sections into one shared provider. The example tests run Examples.exe under mono and
 * compare its standard output, and the debug test also compares the Examples.log file it writes.
 * IGreeter and its two classes are the types the test config maps by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using NUnit.Framework;
using Welsaro.Components.PlugIns;

namespace Tests
{
    public interface IGreeter
    {
        string Greet();
    }

    public class Greeter : IGreeter
    {
        public string Greet()
        {
            return "hello";
        }
    }

    public class Farewell : IGreeter
    {
        public string Greet()
        {
            return "goodbye";
        }
    }

    /// <summary>
    /// Debug logging, the plug-in provider and version information.
    /// </summary>
    [TestFixture]
    public class ComponentTests
    {
        [Test]
        public void LinesReachLog4netAtTheirLevelAlsoFromDatumsLogger()
        {
            MemoryAppender appender = new MemoryAppender();
            // BasicConfigurator attaches the appender to the root logger, so events from every
            // logger name are captured.
            BasicConfigurator.Configure(appender);

            Welsaro.Components.Debug.DebugConsole.Writeline(typeof(ComponentTests), Welsaro.Components.Debug.LogLevel.WARN, "{0} left", 3);
            Welsaro.Datum.Utils.DebugConsole.WriteLine(typeof(ComponentTests), Welsaro.Datum.Utils.LogLevel.Error, "failed");
            Welsaro.Datum.Utils.DebugConsole.WriteLine(typeof(ComponentTests), Welsaro.Datum.Utils.LogLevel.Log, "noted");

            // Both DebugConsole classes end up in log4net: WARN becomes Warn, Error stays Error,
            // and Datum's Log level becomes Info.
            Assert.That(appender.GetEvents().Select(e => e.Level + " " + e.RenderedMessage), Is.EqualTo(new[]
            {
                Level.Warn + " 3 left", Level.Error + " failed", Level.Info + " noted"
            }));
            // The logger is named after the full name of the type passed in.
            Assert.That(appender.GetEvents().First().LoggerName, Is.EqualTo(typeof(ComponentTests).FullName));
        }

        [Test]
        public void LogExceptionSkipsTheInnerExceptionsEmptyMessageAndMissingStackTrace()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);
            try
            {
                // The inner exception has an empty message and, since it is never thrown, no stack
                // trace.
                throw new InvalidOperationException("outer", new Exception(""));
            }
            catch (Exception ex)
            {
                Welsaro.Components.Debug.DebugConsole.LogException(typeof(ComponentTests), ex);
            }

            string[] messages = appender.GetEvents().Select(e => e.RenderedMessage).ToArray();
            // The three events are the outer message, the outer stack trace naming this method,
            // and the "Inner Ex:" header; the inner exception's empty message and missing trace
            // add no events.
            Assert.That(messages.Length, Is.EqualTo(3));
            Assert.That(messages[0], Is.EqualTo("outer"));
            Assert.That(messages[1], Does.Contain(nameof(LogExceptionSkipsTheInnerExceptionsEmptyMessageAndMissingStackTrace)));
            Assert.That(messages[2], Is.EqualTo("Inner Ex:"));
        }

        [Test]
        public void DebugExampleEchoesEveryLevelAndTheExceptionToTheConsoleAndItsLogFile()
        {
            string[] expected =
            {
                "DEBUG,a line at DEBUG", "INFO,a line at INFO", "WARN,a line at WARN", "ERROR,a line at ERROR",
                "FATAL,a line at FATAL", "ERROR,request failed", "ERROR,Inner Ex:", "ERROR,no answer"
            };
            // Each console line is split at the first two commas and only the rest is kept.
            // Stack-trace lines, which contain "  at ", and empty lines are dropped.
            string[] console = RunExample("debug").Split('\n').Where(l => !l.Contains("  at ") && l != "")
                .Select(l => l.Split(new[] { ',' }, 3)[2]).ToArray();
            Assert.That(console, Is.EqualTo(expected));

            string[] log = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples.log"))
                .Where(l => !l.Contains("  at ")).ToArray();
            // The first 24 characters of each log line are skipped. What follows is the level
            // padded to six characters, the logger name and " - ", for example "WARN
            // Examples.DebugExample - a line at WARN".
            Assert.That(log.Select(l => l.Substring(24)), Is.EqualTo(expected.Select(e =>
                e.Split(',')[0].PadRight(6) + "Examples.DebugExample - " + e.Split(',')[1])));
        }

        [Test]
        public void SectionsLoadedInTurnAddToOneContainerAndUnknownNamesGiveNull()
        {
            // tests/App.config's "unity" section maps IGreeter to Greeter as "greeter", "moreUnity" to Farewell as "farewell"
            ComponentProvider.UniqueInstance.Load("unity");
            // Both loads go into the same UniqueInstance, so the second section adds its mapping
            // next to the first.
            ComponentProvider.UniqueInstance.Load("moreUnity");
            Assert.That(((IGreeter)ComponentProvider.UniqueInstance.GetComponent<IGreeter>("greeter")).Greet(), Is.EqualTo("hello"));
            Assert.That(((IGreeter)ComponentProvider.UniqueInstance.GetComponent<IGreeter>("farewell")).Greet(), Is.EqualTo("goodbye"));
            // An unregistered name gives null rather than throwing, whereas loading a section that
            // does not exist throws NullReferenceException.
            Assert.That(ComponentProvider.UniqueInstance.GetComponent<IGreeter>("nobody"), Is.Null);
            Assert.Throws<NullReferenceException>(() => ComponentProvider.UniqueInstance.Load("noSuchSection"));
        }

        [Test]
        public void PlugInExampleResolvesTheGarminProviderItsConfigMaps()
        {
            // The expected output requires Examples' own config to map "garmin" to GarminGPS18 and
            // IsDevicePresent to return true, and a name not mapped is reported as not registered.
            Assert.That(RunExample("plugins garmin nobody"), Is.EqualTo(
                "garmin: Welsaro.Components.GarminGPS18.GarminGPS18, device present: True\nnobody: not registered\n"));
        }

        [Test]
        public void VersionExampleDescribesTheProgramThatStarted()
        {
            // it reads the entry assembly, so it runs in a program of its own whose project sets title and description
            Assert.That(RunExample("version"), Is.EqualTo("description: One short example per library part\nversion: 1.0.0.0\n" +
                "name: Examples\ntitle: Datum component examples\nid: Datum component examples Version 1.0.0.0\n"));
        }

        private static string RunExample(string arguments)
        {
            // Examples.exe is started under mono from the test directory with the arguments
            // appended. Only standard output is redirected, so nothing written to standard error
            // is compared.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // ReadToEnd returns once the process closes its output, so the whole run is
                // captured before the process is disposed.
                return process.StandardOutput.ReadToEnd();
            }
        }
    }
}
