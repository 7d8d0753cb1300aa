/*
 * Starts a built program by running its dll under dotnet with standard output redirected, and
 * gathers the printed lines on a background thread. Tests poll those lines with WaitFor until a
 * condition holds or 60 seconds pass. Dispose kills the whole process tree if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The programs use fixed ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    class Program : IDisposable
    {
        private readonly Process m_process;
        private readonly List<String> m_lines = new List<String>();

        public Program(String name, params String[] args)
        {
            String program = Path.Combine(AppContext.BaseDirectory, name + ".dll");
            m_process = new Process { StartInfo = new ProcessStartInfo("dotnet", args.Prepend(program)) { RedirectStandardOutput = true } };
            // The handler runs on another thread and gets null Data at the end of the stream; the
            // lock guards the list against Lines reading it at the same time.
            m_process.OutputDataReceived += (sender, e) => { lock (m_lines) if (e.Data != null) m_lines.Add(e.Data); };
            m_process.Start();
            m_process.BeginOutputReadLine();
        }

        public List<String> Lines
        {
            // Returns a copy, so callers can enumerate it while more lines keep arriving.
            get { lock (m_lines) return m_lines.ToList(); }
        }

        public List<String> WaitFor(Func<List<String>, bool> condition)
        {
            // Polls every 100 ms and fails the test after 60000 ms, showing everything printed so
            // far.
            for (int waited = 0; !condition(Lines); waited += 100)
            {
                Assert.True(waited < 60000, "Timed out; printed:\n" + String.Join("\n", Lines));
                Thread.Sleep(100);
            }
            return Lines;
        }

        public String Output()
        {
            WaitFor(lines => m_process.HasExited);
            // Once the process has exited, the parameterless WaitForExit also waits for the
            // asynchronous output handling to finish, so the last lines are in the list before it
            // is joined.
            m_process.WaitForExit();
            return String.Join("\n", Lines);
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
                m_process.Kill(true);
            m_process.WaitForExit();
            m_process.Dispose();
        }
    }
}
