// Stand-in for the directory service that Datum's RegServerMgr and TestSetServerConfig read at
// DirectoryServerAddress. It serves what a folder holds (data/ beside it by default):
//   GET /Servers               Servers.xml, the registered servers: <Servers><Server name="" ipVersion=""/>
//   GET /Servers/NAME/Config   NAME.xml, that server's DatumServerConfigurations document
//                              ("default" is the default-settings template), or an <error>
//                              document for a server the folder doesn't hold
//   DirectoryServiceStandIn.exe PORT [FOLDER]      (listens on http://127.0.0.1:PORT/)
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;

namespace StandIns
{
    public class DirectoryServiceStandIn : HttpStandIn
    {
        private readonly string _folder;

        public DirectoryServiceStandIn(int port, string folder) : base("http://127.0.0.1:" + port + "/")
        {
            _folder = folder;
        }

        public static string DefaultFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); }
        }

        protected override void Answer(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string reply;
            if (parts.Length == 1 && parts[0] == "Servers")
                reply = Read("Servers");
            else if (parts.Length == 3 && parts[0] == "Servers" && parts[2] == "Config")
                reply = Read(Uri.UnescapeDataString(parts[1]));
            else
                reply = Error("unknown request " + context.Request.Url.AbsolutePath);
            Console.WriteLine("GET {0}", context.Request.Url.AbsolutePath);

            Reply(context, reply);
        }

        private string Read(string name)
        {
            string path = Path.Combine(_folder, name + ".xml");
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
                return Error("no configuration is held for " + name);
            return File.ReadAllText(path);
        }

        private static string Error(string message)
        {
            return "<error>" + SecurityElement.Escape(message) + "</error>";
        }

        static void Main(string[] args)
        {
            DirectoryServiceStandIn service = new DirectoryServiceStandIn(int.Parse(args[0]), args.Length > 1 ? args[1] : DefaultFolder);
            service.Start();
            Console.WriteLine("directory service stand-in on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
