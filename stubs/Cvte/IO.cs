// Stand-in for the Cvte.IO logging library: lines carry time, level and text, written to the
// console and, when a log folder is given, to a dated file in it.
using System;
using System.IO;

namespace Cvte.IO
{
    public class LogInitInfo
    {
        public bool IsUseConsoleLog { get; set; }

        /// <summary>Folder of the log files; none when empty.</summary>
        public string LogFolder { get; set; }
    }

    public class Logger
    {
        private static readonly object FileLock = new object();
        private readonly LogInitInfo _info;

        public Logger(LogInitInfo info)
        {
            _info = info ?? new LogInitInfo();
        }

        public void Info(string message) => Write("INFO", message, null);

        public void Warn(string message, Exception exception = null) => Write("WARN", message, exception);

        public void Error(string message, Exception exception = null) => Write("ERROR", message, exception);

        public void Error(Exception exception) => Write("ERROR", exception?.Message, exception);

        private void Write(string level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            if (exception != null) line += Environment.NewLine + exception;
            if (_info.IsUseConsoleLog) Console.WriteLine(line);
            if (string.IsNullOrEmpty(_info.LogFolder)) return;
            lock (FileLock)
            {
                Directory.CreateDirectory(_info.LogFolder);
                File.AppendAllText(Path.Combine(_info.LogFolder, $"{DateTime.Now:yyyy-MM-dd}.log"), line + Environment.NewLine);
            }
        }
    }

    public static class Log
    {
        /// <summary>The logger behind the static calls; the start replaces it to log into its folder.</summary>
        public static Logger Current { get; set; } = new Logger(new LogInitInfo { IsUseConsoleLog = true });

        public static void Info(string message) => Current.Info(message);

        public static void Warn(string message, Exception exception = null) => Current.Warn(message, exception);

        public static void Error(string message, Exception exception = null) => Current.Error(message, exception);

        public static void Error(Exception exception) => Current.Error(exception);
    }
}
