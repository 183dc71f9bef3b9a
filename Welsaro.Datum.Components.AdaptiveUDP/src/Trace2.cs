using System.Diagnostics;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// Thin wrapper around the Trace class. 
    /// Allows sinking of WriteLine statements to the Trace object.
    /// </summary>
    class Trace2
    {
        /// <summary>
        /// Forwards to System.Diagnostics.Trace, which sends the output to its configured
        /// listeners.
        /// </summary>
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
