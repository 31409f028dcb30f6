// Part of the collector agent stand-in: its log, written to standard output and appended to the log file.
using System;
using System.IO;

namespace CollectorAgent
{
    /// <summary>
    /// Writes each line to standard output and to the log file, which stays readable by the program that tails
    /// it while the agent runs.
    /// </summary>
    public sealed class AgentLog : IDisposable
    {
        #region Fields

        private const string Logger = "[sf::Redline sfAgentLocal sfAgentLocal StartCommand AgentCommandExecuter AgentCommandExecuter]";

        private readonly StreamWriter writer;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens (or creates) the log file for appending.
        /// </summary>
        public AgentLog(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            writer = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes an INFO line.
        /// </summary>
        public void Info(string message)
        {
            Write("INFO", message);
        }

        /// <summary>
        /// Writes an ERROR line.
        /// </summary>
        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss,fff} {1} {2} - {3}", DateTime.Now, Logger, level, message);
            Console.WriteLine(line);
            writer.WriteLine(line);
        }

        /// <summary>
        /// Closes the log file.
        /// </summary>
        public void Dispose()
        {
            writer.Dispose();
        }

        #endregion
    }
}
