/*
 * Serves byte bodies from a path-keyed dictionary over HTTP on a loopback port chosen at
 * construction, answering on one background thread and returning 404 for unknown paths. Each
 * request's path is counted in Requests before the reply is sent, so a test can check how often a
 * path was fetched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Serves fixed bodies by path on 127.0.0.1 and counts the requests for each path.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
        public string Prefix { get; }

        public LocalHttpServer(IDictionary<string, byte[]> files)
        {
            Prefix = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext blocks until a request arrives and throws once Dispose closes the
                    // listener; returning then ends the thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    // Paths answered with 404 are counted too; the first request stores 1, and
                    // later ones add 1.
                    Requests.AddOrUpdate(path, 1, (k, n) => n + 1);
                    if (files.TryGetValue(path, out byte[] body))
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    // Close finishes the reply, so a 404 goes out with an empty body.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 makes the OS assign a free port, which is read back and released so the
            // HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
