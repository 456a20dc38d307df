/*
 * Serves fixed byte bodies from an in-memory path map over HttpListener on a free loopback port.
 * Requests are answered one at a time on a background thread, and every requested path is
 * recorded. Tests add files, build URLs from Root and check Requests afterwards. Dispose closes
 * the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// A small site on 127.0.0.1 that serves the files given to it and records each path asked for.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly List<string> _requests = new List<string>();

        public TestSite()
        {
            // Port 0 makes the OS pick a free port; the probe is stopped so HttpListener can bind
            // that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Root);
            _listener.Start();
            // A background thread never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Root { get; private set; }

        /// <summary>
        /// How long each page (.html) takes to answer.
        /// </summary>
        public int PageDelay { get; set; }

        public string[] Requests
        {
            // Returns a copy taken under the lock, because the serving thread appends
            // concurrently.
            get { lock (_requests) return _requests.ToArray(); }
        }

        public void Add(string path, string html)
        {
            // Adding the same path again replaces the earlier body.
            _files[path] = Encoding.UTF8.GetBytes(html);
        }

        public void Add(string path, int size)
        {
            // A body of zeros where only the length matters.
            _files[path] = new byte[size];
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; once Close is called it throws, and the
                    // thread ends.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // AbsolutePath drops any query, so lookups and records use the path alone.
                string path = context.Request.Url.AbsolutePath;
                lock (_requests) _requests.Add(path);
                // Requests are served one after another, so delays add up: four pages at 300 ms
                // take at least 1.2 s.
                if (path.EndsWith(".html")) Thread.Sleep(PageDelay);
                byte[] body;
                if (_files.TryGetValue(path, out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    // Unknown paths get 404 with an empty body.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
