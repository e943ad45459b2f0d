using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ElvaVio.Planning.Tests
{
    /// <summary>
    /// A one-route HTTP listener on localhost: each request is handed to the test's handler,
    /// which states the reply.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, (string ContentType, string Body)> handler;

        public LocalServer(Func<HttpListenerRequest, string, (string ContentType, string Body)> handler)
        {
            this.handler = handler;
            // Port 0 makes the OS pick a free loopback port. The probe is stopped again only so
            // that HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = new Uri($"http://localhost:{port}/api/v1/");
            // The prefix is the port's root so that every path reaches the handler. Uri adds
            // api/v1/, and clients resolve their paths against it.
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // Requests are served one at a time on a pool thread, and the constructor does not
            // wait for it.
            Task.Run(Serve);
        }

        public Uri Uri { get; }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var (contentType, reply) = handler(context.Request, body);
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = contentType;
                // The length is set from the encoded bytes, not from the string's length.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
