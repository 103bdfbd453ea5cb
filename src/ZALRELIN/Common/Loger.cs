using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Levels of a log line. Error and ERROR are the same level under the two names the files use.
    /// </summary>
    public enum LogLevel
    {
        All = 0,
        Trace = 1,
        Warning = 2,
        Error = 3,
        ERROR = Error,
        Exception = 4,
    }

    /// <summary>
    /// The program's log: each line goes to standard error with its level, so that the printed
    /// output of the commands on standard output stays clean.
    /// </summary>
    public static class Loger
    {
        static readonly object syncRoot = new object();

        static void Log(LogLevel level, string message, Exception ex)
        {
            string text = message ?? string.Empty;
            if (ex != null)
                text = text + ex;
            lock (syncRoot)
            {
                Console.Error.WriteLine("[{0}] {1}", level, text);
            }
        }

        public static void Write(Exception ex)
        {
            Log(LogLevel.Exception, null, ex);
        }

        public static void Write(string message, Exception ex)
        {
            Log(LogLevel.Exception, message, ex);
        }

        public static void WriteLine(string message, Exception ex)
        {
            Log(LogLevel.Exception, message, ex);
        }

        public static void WriteLine(string message, LogLevel level)
        {
            Log(level, message, null);
        }

        public static void Error(Exception ex)
        {
            Log(LogLevel.Error, null, ex);
        }

        public static void Error(string message)
        {
            Log(LogLevel.Error, message, null);
        }

        public static void Error(string message, Exception ex)
        {
            Log(LogLevel.Error, message, ex);
        }

        public static void Error(string message, string detail)
        {
            Log(LogLevel.Error, message + detail, null);
        }

        public static void Warn(string message)
        {
            Log(LogLevel.Warning, message, null);
        }

        public static void Trace(string message)
        {
            Log(LogLevel.Trace, message, null);
        }
    }
}
