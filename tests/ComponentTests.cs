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

    /// <summary>
    /// Parts 004 (logging), 007 (plug-ins) and 008 (version information).
    /// </summary>
    [TestFixture]
    public class ComponentTests
    {
        [Test]
        public void LinesReachLog4netAtTheirLevelAlsoFromDatumsLogger()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);

            Welsaro.Components.Debug.DebugConsole.Writeline(typeof(ComponentTests), Welsaro.Components.Debug.LogLevel.WARN, "{0} left", 3);
            Welsaro.Datum.Utils.DebugConsole.WriteLine(typeof(ComponentTests), Welsaro.Datum.Utils.LogLevel.Error, "failed");
            Welsaro.Datum.Utils.DebugConsole.WriteLine(typeof(ComponentTests), Welsaro.Datum.Utils.LogLevel.Log, "noted");

            Assert.That(appender.GetEvents().Select(e => e.Level + " " + e.RenderedMessage), Is.EqualTo(new[]
            {
                Level.Warn + " 3 left", Level.Error + " failed", Level.Info + " noted"
            }));
            Assert.That(appender.GetEvents().First().LoggerName, Is.EqualTo(typeof(ComponentTests).FullName));
        }

        [Test]
        public void ComponentsRegisteredInTheConfigFileAreResolvedByName()
        {
            // tests/App.config's "unity" section maps IGreeter to Greeter under the name "greeter"
            ComponentProvider.UniqueInstance.Load("unity");
            IGreeter greeter = (IGreeter)ComponentProvider.UniqueInstance.GetComponent<IGreeter>("greeter");
            Assert.That(greeter.Greet(), Is.EqualTo("hello"));
            Assert.That(ComponentProvider.UniqueInstance.GetComponent<IGreeter>("nobody"), Is.Null);
        }
    
        [Test]
        public void VersionInformationDescribesTheProgramThatStarted()
        {
            // it reads the entry assembly, so it runs in a program of its own
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples.exe") + "\" version")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                Assert.That(process.StandardOutput.ReadToEnd(), Is.EqualTo("Examples Version 1.0.0.0\nExamples 1.0.0.0\n"));
            }
        }
    }
}
