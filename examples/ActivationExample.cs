/*
 * Exercises the activation client against the server URL given as the second command-line
 * argument. For each of three cipher labels it calls the four activation operations with
 * placeholder codes and machine name. It then makes one more AES activation with an empty e-mail.
 * Call runs each operation and prints one line per call. That line reads accepted, or gives the
 * exception's type and message; for an ActivationException it adds the exception's assembly and
 * its ReactivationRequired and CanRetry flags.
 */
using System;
using com.veldelix.Activation;
using com.veldelix.activation.exceptions;

namespace Examples
{
    /// <summary>
    /// The activation client against an activation server: Examples.exe activation URL
    /// </summary>
    static class ActivationExample
    {
        public static void Run(string[] args)
        {
            ActivationServer server = new ActivationServer(args[1]);
            foreach (string cipher in new[] { "AES", "DES", "clear text" })
            {
                // The label sets the two flags: AES gives (true, true), DES gives (false, true)
                // and clear text gives (false, false).
                bool useAES = cipher == "AES";
                bool encrypt = cipher != "clear text";
                Call(cipher, "ActivateSoftware", () => server.ActivateSoftware("CUSTOMER-CODE", "Datum", "MACHINE-1", "user@example.com", null, useAES, encrypt));
                Call(cipher, "PeekActivateSoftware", () => server.PeekActivateSoftware("CUSTOMER-CODE", "Datum", "MACHINE-1", "user@example.com", null, useAES, encrypt));
                Call(cipher, "ValidateActivationCode", () => server.ValidateActivationCode("CUSTOMER-CODE", "ACTIVATION-CODE", "MACHINE-1", useAES, encrypt));
                Call(cipher, "ReleaseActivationCode", () => server.ReleaseActivationCode("ACTIVATION-CODE", "MACHINE-1", useAES, encrypt));
            }
            Call("AES", "ActivateSoftware with an empty e-mail", () => server.ActivateSoftware("CUSTOMER-CODE", "Datum", "MACHINE-1", "", null, true));
        }

        private static void Call(string cipher, string name, Action call)
        {
            try
            {
                call();
                Console.WriteLine("{0} ({1}): accepted", name, cipher);
            }
            catch (ActivationException e)
            {
                // This catch sits before the general one because C# takes the first matching
                // catch.
                Console.WriteLine("{0} ({1}): {2} from {3}: {4} (ReactivationRequired={5}, CanRetry={6})",
                    name, cipher, e.GetType().FullName, e.GetType().Assembly.GetName().Name, e.Message, e.ReactivationRequired, e.CanRetry);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} ({1}): {2}: {3}", name, cipher, e.GetType().FullName, e.Message);
            }
        }
    }
}
