/*
 * Runs a loopback HTTP server for tests. The constructor picks a free port, starts the listener
 * and starts a background loop that answers requests from the given path-to-bytes map. Dispose
 * closes the listener, which ends that loop. PumpUntil lets a test wait for UI-thread work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NativeFlashLauncher.Tests
{
    /// <summary>
    /// Serves fixed files on a free loopback port; any other path answers 404.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files;

        public string Url { get; }

        public TestServer(Dictionary<string, byte[]> files)
        {
            this.files = files;
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener makes the pending wait throw, which ends the loop; any
                // exception here counts as shutdown.
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                // The lookup key is the absolute path, for example "/movie.swf", without the query
                // string.
                if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Pumps messages as Program.Main does, until done or ten seconds have passed.
        /// </summary>
        public static void PumpUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checks again so that a timeout fails the test instead of returning quietly.
            Assert.True(done());
        }
    }
}
