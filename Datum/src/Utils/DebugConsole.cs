using System;

namespace Welsaro.Datum.Utils
{
    public enum LogLevel
    {
        Log,
        Error
    }

    /// <summary>
    /// Datum's name for the component logger: every line is handed on to
    /// Welsaro.Components.Debug.DebugConsole.
    /// </summary>
    public static class DebugConsole
    {
        public static void WriteLine(Type sendingType, LogLevel logLevel, string message)
        {
            Components.Debug.DebugConsole.Writeline(sendingType,
                logLevel == LogLevel.Error ? Components.Debug.LogLevel.ERROR : Components.Debug.LogLevel.INFO, message);
        }
    }
}
