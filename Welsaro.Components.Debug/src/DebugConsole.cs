/*
 * Sends each message to a log4net logger named for the calling type and, when the
 * EnableConsoleOutput setting is on, echoes it to the console as a comma-separated line. The
 * format-string overload and LogException both end in the three-argument Writeline, whose shared
 * lock keeps log and console writes from different threads apart.
 */
using System;
using log4net;

namespace Welsaro.Components.Debug
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL,
    }




    public static class DebugConsole
    {
        private static Object LockObj = new Object();


        public static void LogException(Type sendingType, Exception ex)
        {
            // Each line is its own locked call, so another thread's message can land between them;
            // only one level of inner exception is written.
            Writeline(sendingType, LogLevel.ERROR, ex.Message);
            Writeline(sendingType, LogLevel.ERROR, ex.StackTrace);
            if (ex.InnerException != null)
            {
                Writeline(sendingType, LogLevel.ERROR, "Inner Ex:");
                if (! String.IsNullOrEmpty(ex.InnerException.Message))
                {
                    Writeline(sendingType, LogLevel.ERROR, ex.InnerException.Message);    
                }
                if (! String.IsNullOrEmpty(ex.InnerException.StackTrace))
                {
                    Writeline(sendingType, LogLevel.ERROR, ex.InnerException.StackTrace);
                }
            }
        }


        public static void Writeline(Type sendingType, LogLevel logLevel, string message)
        {
            lock (LockObj)
            {
                var log = LogManager.GetLogger(sendingType);
                // A value outside the five members matches no case, so log4net gets nothing, yet
                // the console line still prints, with an empty level field.
                switch (logLevel)
                {
                    case LogLevel.WARN:
                        log.Warn(message);
                        break;
                    case LogLevel.DEBUG:
                        log.Debug(message);
                        break;
                    case LogLevel.ERROR:
                        log.Error(message);
                        break;
                    case LogLevel.FATAL:
                        log.Fatal(message);
                        break;
                    case LogLevel.INFO:
                        log.Info(message);
                        break;
                }
                if (Properties.Settings.Default.EnableConsoleOutput)
                {
                    var level = Enum.GetName(typeof (LogLevel), logLevel);
                    // The timestamp is UTC, and its milliseconds follow a colon rather than a dot.
                    Console.WriteLine("{0:MM/dd/yyyy HH:mm:ss:fff},{1},{2},{3}", DateTime.UtcNow, 
                        sendingType,
                        level,
                        message
                        );
                }
            }
        }


        public static void Writeline(Type sendingType, LogLevel logLevel, string format, params object[] args)
        {
            // String.Format runs before the lock, so a format and argument mismatch throws here
            // and nothing is logged.
            Writeline(sendingType, logLevel, String.Format(format, args));
        }
    }
}
