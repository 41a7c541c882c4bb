using System;
using System.Diagnostics;
using System.IO;

namespace TbtServiceUtilities
{
    /// <summary>
    /// Writes each message at or above its level, with time and level, to the file
    /// &lt;name&gt;.log beside the program.
    /// </summary>
    public class Logger
    {
        private readonly TraceLevel m_level;
        private readonly string m_logFile;
        private readonly object m_lock = new object();

        /// <summary>
        /// Constructor for the Logger class.
        /// </summary>
        /// <param name="level">The least severe level that is written.</param>
        /// <param name="name">Name of the log file, without its extension.</param>
        public Logger(TraceLevel level, string name)
        {
            m_level = level;
            m_logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log");
        }

        /// <summary>
        /// Writes an informational message.
        /// </summary>
        public void LogInfo(string message)
        {
            Write(TraceLevel.Info, message);
        }

        /// <summary>
        /// Writes an error message.
        /// </summary>
        public void LogErr(string message)
        {
            Write(TraceLevel.Error, message);
        }

        private void Write(TraceLevel level, string message)
        {
            // TraceLevel grows from Error to Verbose, so a message is kept while its level is not
            // above the logger's.
            if (level > m_level)
            {
                return;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine);
            // The event threads log at the same time; other processes may share the file.
            lock (m_lock)
            {
                using (var stream = new FileStream(m_logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(line);
                }
            }
        }
    }
}
