using System;
using log4net.Config;
using Welsaro.Components.Debug;

namespace Examples
{
    /// <summary>
    /// A line at every level and an exception with an inner one, logged to the console and to
    /// Examples.log beside the program: Examples.exe debug
    /// </summary>
    static class DebugExample
    {
        public static void Run(string[] args)
        {
            XmlConfigurator.Configure();
            foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
                DebugConsole.Writeline(typeof(DebugExample), level, "a line at {0}", level);
            try
            {
                try
                {
                    throw new TimeoutException("no answer");
                }
                catch (Exception inner)
                {
                    throw new InvalidOperationException("request failed", inner);
                }
            }
            catch (Exception ex)
            {
                DebugConsole.LogException(typeof(DebugExample), ex);
            }
        }
    }
}
