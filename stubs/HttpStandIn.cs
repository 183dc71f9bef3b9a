// The HTTP listener that the server stand-ins in stubs/ share: it answers each request on a
// thread of its own until stopped.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    public abstract class HttpStandIn
    {
        private readonly HttpListener _listener = new HttpListener();

        protected HttpStandIn(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                Answer(context);
            }
        }

        protected abstract void Answer(HttpListenerContext context);

        protected static void Reply(HttpListenerContext context, string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
