/*
 * A test HTTP server that picks a free loopback port and serves files from the feeds folder of the
 * output directory as XML. Any other path gets 404. Tests can read the recorded request paths or
 * wait for a given number of them, and a monitor on the request list links the serving loop to
 * those waits. The assembly attribute runs tests one at a time, since they share the isolated
 * store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenriTor.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 at a free port: serves the files of feeds/ by name and records
    /// the path and query of every request.
    /// </summary>
    sealed class FeedServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        public FeedServer()
        {
            // Port 0 lets the system pick a free port; the probe is stopped again so HttpListener
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            // The serving loop runs on the thread pool without being awaited, and ends when the
            // listener is closed.
            Task.Run(Serve);
        }

        public string BaseUrl { get; private set; }

        public List<string> Requests
        {
            // Gives a copy taken under the lock, so callers can use it while more requests arrive.
            get { lock (_requests) return new List<string>(_requests); }
        }

        public bool WaitForRequests(int count)
        {
            lock (_requests)
            {
                // Wait sits in a loop because a pulse can come before the count is reached. Each
                // wait gets its own ten seconds, so the whole call can take longer than that.
                while (_requests.Count < count)
                    if (!Monitor.Wait(_requests, TimeSpan.FromSeconds(10)))
                        return false;
                return true;
            }
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                // GetFileName keeps only the last path segment, so a directory part of the URL is
                // dropped, and the query plays no part.
                string file = Path.Combine(AppContext.BaseDirectory, "feeds", Path.GetFileName(context.Request.Url.AbsolutePath));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentType = "application/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // The request is recorded only after the response is closed, so a waiting test
                // sees it only once the reply has gone out.
                context.Response.Close();
                lock (_requests)
                {
                    _requests.Add(context.Request.Url.PathAndQuery);
                    // PulseAll wakes every waiter so that each one rechecks its own count.
                    Monitor.PulseAll(_requests);
                }
            }
        }

        public void Dispose()
        {
            // Closing makes the pending GetContextAsync throw, and Serve then returns.
            _listener.Close();
        }

        /// <summary>
        /// Tests share one isolated store; each removes what it wrote.
        /// </summary>
        public static void DeleteFromIsoStore(params string[] fileNames)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Names with no file are skipped, so a call is harmless even when a test wrote
                // nothing.
                foreach (string fileName in fileNames)
                    if (iso.FileExists(fileName))
                        iso.DeleteFile(fileName);
            }
        }
    }
}
