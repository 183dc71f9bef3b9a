/*
 * Starts a named-pipe server whose handler prints each received message as UTF-8. It then connects
 * a client to the same pipe name and 256 size, sends three strings, waits, and stops the server.
 */
using System;
using System.Text;
using System.Threading;
using Welsaro.Components.IO.Pipes;

namespace Examples
{
    /// <summary>
    /// A named-pipe server printing what a client sends it: Examples.exe pipes (Windows only)
    /// </summary>
    static class PipesExample
    {
        public static void Run(string[] args)
        {
            NamedPipeServerManaged server = new NamedPipeServerManaged("datum_examples", 256);
            server.OnReceivedMessage += (sender, e) =>
                Console.WriteLine("server received: {0}", Encoding.UTF8.GetString(e.Buffer, 0, e.BytesReceived));
            server.Start();

            NamedPipeClientManaged client = new NamedPipeClientManaged("datum_examples", 256);
            client.Connect();
            foreach (string message in new[] { "first", "second", "third" })
                client.SendMessage(message);
            // The fixed half-second pause gives the server's handler time to print the three
            // messages before Stop closes it.
            Thread.Sleep(500);
            server.Stop();
        }
    }
}
