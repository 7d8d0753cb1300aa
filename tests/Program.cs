using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The programs listen and connect on fixed ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One of the built programs, started as `dotnet name.dll args` beside the tests, with the
    /// lines it prints collected. Disposing it ends it.
    /// </summary>
    class Program : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly Process m_process;
        private readonly List<String> m_lines = new List<String>();

        public Program(String name, params String[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
            foreach (String arg in args)
                start.ArgumentList.Add(arg);
            m_process = new Process { StartInfo = start };
            m_process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (m_lines) m_lines.Add(e.Data); };
            m_process.Start();
            m_process.BeginOutputReadLine();
        }

        public List<String> Lines
        {
            get { lock (m_lines) return m_lines.ToList(); }
        }

        public bool HasExited
        {
            get { return m_process.HasExited; }
        }

        /// <summary>
        /// Waits until the printed lines satisfy the condition, failing after the timeout.
        /// </summary>
        public List<String> WaitFor(Func<List<String>, bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition(Lines))
            {
                Assert.True(clock.Elapsed < Timeout, "Timed out; printed:\n" + String.Join("\n", Lines));
                Thread.Sleep(100);
            }
            return Lines;
        }

        /// <summary>
        /// Waits for the program to end by itself and returns all it printed.
        /// </summary>
        public List<String> Output()
        {
            Assert.True(m_process.WaitForExit(Timeout), "Did not end; printed:\n" + String.Join("\n", Lines));
            m_process.WaitForExit();
            return Lines;
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
                m_process.Kill(true);
            m_process.Dispose();
        }
    }
}
