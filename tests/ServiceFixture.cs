/*
 * Runs the node server from stubs/meeting-service as a child process on a free loopback port, and
 * points the application's API URL at it. One ServiceFixture is shared by every test class in the
 * "service" collection. The assembly attribute turns off parallel test runs, since the tests share
 * static state such as ApplicationSettings.ApiUrl. A test that needs a server with other arguments
 * creates its own Service. Each Service gathers the server's stdout lines so a test can wait for a
 * line with a given prefix.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaTor.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RendaTor.Tests
{
    /// <summary>
    /// Starts the meeting-service stand-in of stubs/ on free local ports for the test run.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Walks up from the test assembly's folder to the first ancestor that holds RendaTor.sln;
        /// the server's working folder is found from there.
        /// </summary>
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Minimum version "0.0.0" and a one-second ping interval are passed to server.js.
        /// </summary>
        public Service Main { get; } = new Service("0.0.0", 1);

        public ServiceFixture()
        {
            Main.UseForApi();
        }

        public void Dispose() => Main.Dispose();

        private static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "RendaTor.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    public sealed class Service : IDisposable
    {
        private readonly Process _process;

        public ConcurrentQueue<string> Output { get; } = new ConcurrentQueue<string>();
        public string Url { get; }

        public Service(string minimumVersion, int pingSeconds)
        {
            // Port 0 lets the OS choose a free port; the listener is stopped again so that node
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";

            _process = Process.Start(new ProcessStartInfo("node", $"server.js {port} {minimumVersion} {pingSeconds}")
            {
                WorkingDirectory = Path.Combine(ServiceFixture.Root, "stubs", "meeting-service"),
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // A null Data marks the end of the stream and is not queued.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) Output.Enqueue(e.Data); };
            _process.BeginOutputReadLine();

            // Retries the connection every 100 ms; once tries reaches 100 (about ten seconds), the
            // filter lets the SocketException escape.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (var client = new TcpClient()) client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void UseForApi() => ApplicationSettings.ApiUrl = Url;

        public string WaitForLine(string prefix, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                // Picks the most recent matching line and returns the text after the prefix, or
                // null once the timeout passes.
                var line = Output.LastOrDefault(l => l.StartsWith(prefix));
                if (line != null)
                    return line.Substring(prefix.Length);
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException once the process has exited, and that is
            // ignored, so Dispose may run twice.
            try { _process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Binds the collection name "service" to one shared ServiceFixture.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
