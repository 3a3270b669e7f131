using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KSocroacBD.Tests
{
    // Runs the stand-in app server (stubs/KSocroacWCF, built with the solution) under mono on a free port.
    public sealed class ServerFixture : IDisposable
    {
        private Process process;

        public string Port { get; }
        // What the server has printed since it last started.
        public List<string> Lines { get; } = new List<string>();

        public ServerFixture()
        {
            // Port 0 makes the system choose a free port; the listener is stopped so the server
            // can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            // Cleared first so that after a restart Lines holds only the new process's output.
            lock (Lines) Lines.Clear();
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // Five levels up from the test output folder bin/<configuration>/<framework> is the
            // repository root; Parent.Name picks the stub built in the same configuration.
            string exe = Path.Combine(output.FullName, "../../../../../stubs/KSocroacWCF/bin", output.Parent.Name, "net48/KSocroacWCF.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"{exe} net.tcp://localhost:{Port}/KSocroacWCF") { RedirectStandardOutput = true });
            var listening = new TaskCompletionSource();
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                lock (Lines) Lines.Add(e.Data);
                // The server prints its first line only after host.Open, so any line means it is
                // listening; later lines make TrySetResult do nothing.
                listening.TrySetResult();
            };
            process.BeginOutputReadLine();
            Assert.True(listening.Task.Wait(TimeSpan.FromSeconds(30)), "the stand-in server did not start");
        }

        // Whether the server prints this line within 10 s: its output arrives through a pipe, after the call's reply.
        public bool Printed(string line)
        {
            // 100 tries 100 ms apart give the 10 s.
            for (int tries = 0; tries < 100; tries++, Thread.Sleep(100))
                lock (Lines)
                    if (Lines.Contains(line)) return true;
            return false;
        }

        // Sends the server a signal: STOP pauses it, CONT resumes it.
        public void Signal(string signal) => Process.Start("kill", $"-{signal} {process.Id}").WaitForExit();

        public void Stop()
        {
            process.Kill();
            // Waits until the process is gone, so a following Start can use the same port.
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }
}
