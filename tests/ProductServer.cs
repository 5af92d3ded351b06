/*
 * Serves fixed answers over HTTP on a free local port for the tests and records each requested
 * path. The constructor picks the port, starts the listener and a background loop that answers one
 * request at a time from the given dictionary. Server builds a ServerDTO aimed at that port, Paths
 * copies the record under the lock the loop uses, and Dispose closes the listener, which ends the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dortanex.Mobile.Common;

namespace Dortanex.Mobile.Tests
{
    /// <summary>
    /// A product server on 127.0.0.1 that answers the paths it is given and 404 to any other,
    /// and keeps the paths it was asked for.
    /// </summary>
    public sealed class ProductServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> paths = new List<string>();
        private readonly int port;

        public ProductServer(Dictionary<string, string> answers)
        {
            // Binding to port 0 lets the system choose a free port, which is read, then released
            // for HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, GetContextAsync throws and the loop
                    // returns.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var path = context.Request.Url.AbsolutePath;
                    lock (paths) paths.Add(path);
                    // Keys must match the whole absolute path, so a query string is ignored and
                    // "/MyWebsite/api/status" finds no "/api/status" key; a miss gets 404 with an
                    // empty body.
                    var found = answers.TryGetValue(path, out var answer);
                    context.Response.StatusCode = found ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes(found ? answer : "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public List<string> Paths
        {
            // Returns a copy taken under the lock, so callers can count and compare while the loop
            // keeps adding.
            get { lock (paths) return new List<string>(paths); }
        }

        /// <summary>
        /// Builds, without saving, a server aimed at this listener: by default a Catalog Services
        /// type, enabled, with no suffix.
        /// </summary>
        public ServerDTO Server(string name, string type = Products.CatalogServices, bool enabled = true, string suffix = "")
        {
            return new ServerDTO { ServerName = name, ServerUri = "127.0.0.1", ServerPort = port.ToString(), ApplicationSuffix = suffix, Type = type, IsEnabled = enabled };
        }

        public void Dispose() => listener.Close();
    }
}
