/*
 * Implements ILogger by filtering each message on its level, appending it as one tab-separated
 * line to the log file, and then raising it. Errors go out through EventSender.OnError and every
 * other level through OnNotify. All four public log methods go through Write, which decides
 * whether anything happens at all.
 */
using System;
using System.IO;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Appends one line per message to its log file. A logger whose severity was never set writes
    /// every level.
    /// </summary>
    public class LoggerEngine : ILogger
    {
        private const int ErrorLevel = 0;
        private const int NormalLevel = 1;
        private const int Dbg2Level = 2;
        private const int Dbg3Level = 3;

        private readonly string name;
        private readonly int codeBase;
        private readonly object fileLock = new object();
        private string logFileName;
        /// <summary>
        /// int.MaxValue exceeds every level, so all four levels are written until SetLogSeverity
        /// lowers it.
        /// </summary>
        private int severity = int.MaxValue;

        public LoggerEngine(string name, string logFilePath, int codeBase)
        {
            this.name = name;
            this.codeBase = codeBase;
            logFileName = logFilePath;
        }

        public LoggerEventSvc EventSender { get; } = new LoggerEventSvc();

        public void SetLogSeverity(int severity)
        {
            this.severity = severity;
        }

        public LogType SystemSeverityLevel()
        {
            return (LogType)severity;
        }

        public void SetLogFileName(string fileName)
        {
            logFileName = fileName;
        }

        public string GetLogFileName()
        {
            return logFileName;
        }

        public void Error(int id, string text, int value)
        {
            LogItem item = Write(ErrorLevel, id, text, value);
            if (item != null)
            {
                EventSender.OnError(new LoggerEventArgs(item));
            }
        }

        public void Normal(int id, string text, int value)
        {
            Notify(NormalLevel, id, text, value);
        }

        public void Dbg2(int id, string text, int value)
        {
            Notify(Dbg2Level, id, text, value);
        }

        public void Dbg3(int id, string text, int value)
        {
            Notify(Dbg3Level, id, text, value);
        }

        private void Notify(int level, int id, string text, int value)
        {
            LogItem item = Write(level, id, text, value);
            if (item != null)
            {
                EventSender.OnNotify(new LoggerEventArgs(item));
            }
        }

        // Writes the message when the severity lets its level through; null when it does not.
        private LogItem Write(int level, int id, string text, int value)
        {
            // A message passes when its level is at most the severity. With severity 1, Error (0)
            // and Normal (1) are written, but Dbg2 (2) returns null and raises no event; with -1
            // nothing passes.
            if (level > severity)
            {
                return null;
            }
            // With a code base of 5000 and LOG_ERROR (1), the ID stored and written is 5001.
            LogItem item = new LogItem { ID = codeBase + id, Level = level, Text = text, Value = value };
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}\t{5}{6}",
                DateTime.Now, name, level, item.ID, value, text, Environment.NewLine);
            try
            {
                // The lock belongs to the instance, so writes through one logger do not
                // interleave, but two loggers sharing one file are not ordered against each other.
                lock (fileLock)
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(logFileName));
                    // Creating the folder first lets the first message reach a path whose folder
                    // does not exist yet.
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(logFileName, line);
                }
            }
            catch (SystemException)
            {
                // A log file that cannot be written (a bad path, no access) does not stop the
                // caller's work.
            }
            // The item is returned even when the file write failed, so listeners still get the
            // message.
            return item;
        }
    }
}
