using System;
using System.IO;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Writes the log (InstallManager.log), the install report (InstallReport.txt) and the
    /// performance trace (PerfTrace.txt) in one folder.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object m_lock = new object();
        private readonly string m_logFolder;

        /// <summary>
        /// Logger constructor: the files go to logFolder, or to the temp folder when it is null or empty.
        /// </summary>
        public Logger(string logFolder)
        {
            m_logFolder = string.IsNullOrEmpty(logFolder) ? Path.GetTempPath() : logFolder;
            Directory.CreateDirectory(m_logFolder);
        }

        /// <summary>
        /// Logs an information message.
        /// </summary>
        public void LogInfo(string message, LogCat category)
        {
            Log("INFO", category, message);
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        public void LogWarning(string message, LogCat category)
        {
            Log("WARNING", category, message);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        public void LogError(string message, LogCat category)
        {
            Log("ERROR", category, message);
        }

        /// <summary>
        /// Logs an exception as an error.
        /// </summary>
        public void LogError(Exception exception, LogCat category)
        {
            Log("ERROR", category, exception.ToString());
        }

        /// <summary>
        /// Adds a "Name=value" line to the install report.
        /// </summary>
        public void InstallReportInfo(string message)
        {
            Append("InstallReport.txt", message);
        }

        /// <summary>
        /// Adds a "Name=value" line marked as an error to the install report.
        /// </summary>
        public void InstallReportError(string message)
        {
            Append("InstallReport.txt", "ERROR " + message);
        }

        /// <summary>
        /// Adds an entry or exit line to the performance trace.
        /// </summary>
        public void PerfReportTrace(string message, bool isEntry)
        {
            Append("PerfTrace.txt", DateTime.Now.ToString("HH:mm:ss.fff") + (isEntry ? " Entry " : " Exit ") + message);
        }

        /// <summary>
        /// Writes a "time level category message" line to the log.
        /// </summary>
        private void Log(string level, LogCat category, string message)
        {
            Append("InstallManager.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + category + " " + message);
        }

        /// <summary>
        /// Appends a line to one of the files, under the one lock; readers may share the file meanwhile.
        /// </summary>
        private void Append(string fileName, string line)
        {
            lock (m_lock)
            {
                using (var writer = new StreamWriter(new FileStream(Path.Combine(m_logFolder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    writer.Write(line + Environment.NewLine);
                }
            }
        }
    }
}
