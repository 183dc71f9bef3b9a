/*
 * Starts the program from the test-set file named by the first command-line argument. It first
 * configures log4net, has a TestSetServerConfig built on a RegServerMgr retrieve the test-set
 * configuration path, and loads the UDP helper. It then opens the test set and runs the throughput
 * form until the form closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Datum.Properties;

namespace Datum
{
    /// <summary>
    /// The program's start, its folders and its settings.
    /// </summary>
    static class App
    {
        /// <summary>
        /// Both folders sit under the executable's folder, so they do not depend on the working
        /// directory.
        /// </summary>
        public static string DefaultConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
        public static string DefaultDataFilesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        public static Settings settings = Settings.Default;

        public static void SaveSettings()
        {
            settings.Save();
        }

        /// <summary>
        /// Datum.exe TESTSET_FILE
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            new TestSetServerConfig(new RegServerMgr()).RetrieveTestSetConfigPath();
            new UDPHelper().Load();

            TestSet testSet;
            try
            {
                // With no argument, args[0] throws as well, and the catch below ends the program
                // without a window.
                testSet = new TestSet(args[0]);
            }
            catch (Exception)
            {
                // TestSet has told the user why
                return;
            }
            // The initializer runs after the constructor, so the test set's name replaces the
            // constructor's "Throughput" title.
            Application.Run(new FormThroughput { Text = testSet.Name });
        }
    }
}
