// Stand-in for the device package runtime (uDPI): the logging interface every package class and job writes to.
using System;
using System.Diagnostics;

namespace uDPI.Log
{
    /// <summary>
    /// Where a log line goes; the stand-in loggers write every kind to their one target.
    /// </summary>
    public enum LogType
    {
        FILE,
        FileOnly,
        LogOnly,
        FileAndEvtLog,
        FileAndConsole,
        FileAndServer,
        FileAndService,
        ApplicationError
    }

    /// <summary>
    /// The one logger interface (uDTM.Common.Logger implements it).
    /// </summary>
    public interface ILogger
    {
        void Error(string message, LogType logType = LogType.FileOnly);
        void Debug(string message, LogType logType = LogType.FileOnly);
        void Info(string message, LogType logType = LogType.FileOnly);
        void Fatal(string message, LogType logType = LogType.FileOnly);
        void Exception(string message, Exception exception, LogType logType = LogType.FileOnly);
    }

    /// <summary>
    /// Logger of the runtime itself (the factory gets none): writes to System.Diagnostics.Trace.
    /// </summary>
    internal class TraceLogger : ILogger
    {
        private string _Name;

        public TraceLogger(string name)
        {
            _Name = name;
        }

        public void Error(string message, LogType logType = LogType.FileOnly) { Write("ERROR", message); }
        public void Debug(string message, LogType logType = LogType.FileOnly) { Write("DEBUG", message); }
        public void Info(string message, LogType logType = LogType.FileOnly) { Write("INFO", message); }
        public void Fatal(string message, LogType logType = LogType.FileOnly) { Write("FATAL", message); }
        public void Exception(string message, Exception exception, LogType logType = LogType.FileOnly)
        {
            Write("EXCEPTION", message + " " + exception);
        }

        private void Write(string level, string message)
        {
            Trace.WriteLine(string.Format("{0:O} {1} {2} {3}", DateTime.Now, _Name, level, message));
        }
    }
}
