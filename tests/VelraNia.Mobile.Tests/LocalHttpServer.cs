using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Tests
{
    /// <summary>A listener on 127.0.0.1 that records each request and answers it through the given handler.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public WebHeaderCollection Headers;
            public byte[] Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, (int Status, string Body)> _handler;

        public List<Request> Requests { get; } = new List<Request>();

        public string BaseUrl { get; }

        public LocalHttpServer(Func<Request, (int Status, string Body)> handler)
        {
            _handler = handler;
            // Port 0 lets the system pick a free port; the probe is stopped so the listener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes this throw, which ends the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                var body = new MemoryStream();
                // The body is read in full, so the handler gets its bytes.
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Headers = (WebHeaderCollection)context.Request.Headers,
                    Body = body.ToArray()
                };
                // Serve runs on a pool thread, so additions are made under a lock on the list.
                lock (Requests) Requests.Add(request);

                // Requests are handled one at a time, in order.
                var (status, text) = _handler(request);
                context.Response.StatusCode = status;
                // Every response carries the same ETag and the current time as Last-Modified,
                // whatever the handler returns.
                context.Response.Headers["ETag"] = "\"0x1\"";
                context.Response.Headers["Last-Modified"] = DateTime.UtcNow.ToString("R");
                // A null body is sent as an empty one.
                var bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
