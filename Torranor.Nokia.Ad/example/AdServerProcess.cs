using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Torranor.Nokia.Ad.Example
{
    /// <summary>
    /// Runs the ad server stand-in in its own process on a free port of 127.0.0.1, and collects the
    /// requests it prints.
    /// </summary>
    public sealed class AdServerProcess : IDisposable
    {
        private readonly Process process;

        public AdServerProcess()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AdServer.dll") + "\" 0");
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            string listening = process.StandardOutput.ReadLine();
            Proxy = new Uri("http://127.0.0.1:" + listening.Substring(listening.LastIndexOf(':') + 1));
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    Requests.Add(line.Substring("request ".Length));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The server's address, to be used as the HTTP proxy.
        /// </summary>
        public Uri Proxy { get; private set; }

        public BlockingCollection<string> Requests { get; } = new BlockingCollection<string>();

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
