using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Expand.Logging.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free local port, points ReportingUri at it and sets the
    /// library up once, as a WinForms client does.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        #region Fields

        private readonly Process server;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        #endregion Fields

        #region Constructors

        public ServerFixture()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            BmsErrorReport.ReportingUri = new Uri($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/");
            port.Stop();
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoderrServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", $"{program} {BmsErrorReport.ReportingUri}") { UseShellExecute = false, RedirectStandardOutput = true });
            server.OutputDataReceived += (sender, e) => lines.Add(e.Data ?? "");
            server.BeginOutputReadLine();
            Assert.StartsWith("listening", lines.Take());
            BmsErrorReport.InitialiseWinForms(BmsErrorReport.AppTypeEnum.Client);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The next line that the server printed: what was posted, to which app key, and its body.
        /// </summary>
        public (string Kind, string AppKey, JObject Body) Next()
        {
            Assert.True(lines.TryTake(out string line, 10000), "the server received nothing");
            string[] parts = line.Split(new[] { ' ' }, 3);
            return (parts[0], parts[1], JObject.Parse(parts[2]));
        }

        public void Dispose()
        {
            server.Kill();
        }

        #endregion Methods
    }
}
