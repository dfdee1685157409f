using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SolneRen.Tests
{
    // The update and telemetry server stand-in (stubs/server.py) on a free loopback port.
    class StandInServer : IDisposable
    {
        public readonly string Content;
        public readonly string Output;
        public readonly int Port;
        private readonly Process process;

        public StandInServer(string root)
        {
            Content = Path.Combine(root, "content");
            Output = Path.Combine(root, "received");
            Directory.CreateDirectory(Content);
            // The port argument 0 leaves the choice of a free port to the script.
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" 0 \"{1}\" \"{2}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.py"), Content, Output))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The second space-separated word of the first line is parsed as the port; this blocks
            // until that line is written.
            Port = int.Parse(process.StandardOutput.ReadLine().Split(' ')[1]);
        }

        // The requests received: the .headers text of each, in order.
        public List<string> Requests()
        {
            return Directory.GetFiles(Output, "*.headers").OrderBy(f => f).Select(File.ReadAllText).ToList();
        }

        public List<byte[]> Bodies()
        {
            return Directory.GetFiles(Output, "*.body").OrderBy(f => f).Select(File.ReadAllBytes).ToList();
        }

        // A loopback port that nothing listens on.
        public static int ClosedPort()
        {
            // Port 0 lets the system pick a free port, which is released by Stop before it is
            // returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            // Waits so the script has ended when Dispose returns.
            process.WaitForExit();
        }
    }
}
