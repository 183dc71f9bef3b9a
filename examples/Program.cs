/*
 * Passes control to one example's Run, chosen by the first command-line argument. The whole
 * argument array goes on unchanged, so each example reads its own parameters from index 1 onward.
 * With no argument, or with a word that no case matches, the program prints the usage line and
 * does nothing else.
 */
using System;

namespace Examples
{
    /// <summary>
    /// One short example per library part, picked by the first argument.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // An empty argument list becomes the empty string, which matches no case and so
            // reaches the usage message.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "udp":
                    AdaptiveUdpExample.Run(args);
                    break;
                case "activation":
                    ActivationExample.Run(args);
                    break;
                case "garmin":
                    GarminExample.Run(args);
                    break;
                case "version":
                    VersionExample.Run(args);
                    break;
                case "debug":
                    DebugExample.Run(args);
                    break;
                case "plugins":
                    PlugInExample.Run(args);
                    break;
                case "pipes":
                    PipesExample.Run(args);
                    break;
                default:
                    Console.WriteLine("usage: Examples.exe udp PORT | activation URL | garmin | version | debug | plugins NAME... | pipes");
                    break;
            }
        }
    }
}
