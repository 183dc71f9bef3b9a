// Stand-in for the licence (activation) server that com.veldelix.Activation's ActivationServer posts to. It holds
// no licences and always refuses: every ActivationRequest, whatever its command or cipher, is
// answered with an ActivationResponse version 1.0 whose error names an exception type of the
// Exceptions assembly ("Namespace.Type:message"). It never answers "ok".
//   ActivationServerStandIn.exe PORT|URL      (a port listens on http://127.0.0.1:PORT/)
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StandIns
{
    public class ActivationServerStandIn : HttpStandIn
    {
        public const string Refusal = "com.veldelix.activation.exceptions.CustomerActivationCodeNotFound:No licence is held by this activation server";


        public ActivationServerStandIn(string prefix) : base(prefix)
        {
        }

        public static string PrefixFor(string portOrUrl)
        {
            int port;
            return int.TryParse(portOrUrl, out port) ? "http://127.0.0.1:" + port + "/" : portOrUrl;
        }

        protected override void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            XElement request = null;
            try
            {
                request = XElement.Parse(body);
            }
            catch (Exception)
            {
            }

            string reply = "";
            if (request != null && request.Name == "ActivationRequest")
                reply = "<ActivationResponse version='1.0' result='error'>" + SecurityElement.Escape(Refusal) + "</ActivationResponse>";
            else
                context.Response.StatusCode = 400;
            Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, request != null ? request.Name.ToString() : "no request", context.Response.StatusCode == 400 ? "bad request" : "refused");

            Reply(context, reply);
        }

        static void Main(string[] args)
        {
            ActivationServerStandIn server = new ActivationServerStandIn(PrefixFor(args[0]));
            server.Start();
            Console.WriteLine("activation server stand-in on {0} (it refuses every request)", PrefixFor(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
