using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ThunderboltService.Tests
{
    /// <summary>
    /// Runs the service as its own Main starts it, under the stand-in service control manager,
    /// with the given controllers file, and collects what it prints.
    /// </summary>
    internal sealed class HostedService
    {
        private const string ToastPrefix = "SendToastService AppUp.ThunderboltControlCenter_8j3eq9eme6ctt ";
        private readonly Process m_process;
        private readonly string m_controllersFile = Path.GetTempFileName();
        private readonly List<string> m_lines = new List<string>();

        public HostedService(params string[] controllers)
        {
            File.WriteAllLines(m_controllersFile, controllers);
            var startInfo = new ProcessStartInfo("mono", "ServiceHost.exe ThunderboltService.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            startInfo.EnvironmentVariables["THUNDERBOLT_CONTROLLERS"] = m_controllersFile;
            m_process = Process.Start(startInfo);
            m_process.OutputDataReceived += (sender, e) =>
            {
                lock (m_lines)
                {
                    if (e.Data != null)
                    {
                        m_lines.Add(e.Data);
                    }
                }
            };
            m_process.BeginOutputReadLine();
        }

        public void Send(string command)
        {
            m_process.StandardInput.WriteLine(command);
            m_process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until the given number of toasts has been launched.
        /// </summary>
        public void WaitForToasts(int count)
        {
            var timer = Stopwatch.StartNew();
            while (Toasts.Count < count && timer.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Sends stop and returns all that was printed once the process has ended.
        /// </summary>
        public List<string> Stop()
        {
            Send("stop");
            Assert.True(m_process.WaitForExit(20000), "the service host did not end after stop");
            m_process.WaitForExit();
            File.Delete(m_controllersFile);
            return Lines;
        }

        public List<string> Lines
        {
            get
            {
                lock (m_lines)
                {
                    return m_lines.ToList();
                }
            }
        }

        /// <summary>
        /// Key and value of each toast launched, in order.
        /// </summary>
        public List<string> Toasts
        {
            get
            {
                return Lines.Where(l => l.Contains(ToastPrefix)).Select(l => l.Substring(l.IndexOf(ToastPrefix) + ToastPrefix.Length)).ToList();
            }
        }
    }
}
