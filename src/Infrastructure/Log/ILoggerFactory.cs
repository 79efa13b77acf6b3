using System;
using System.IO;
using System.Threading;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;

namespace ELVIRIA.Windows.Client.Infrastructure.Log
{
    /// <summary>
    /// Opens, hands out and closes the program's logger, which writes NetHelp.log in the data
    /// path. A line logged after StopLogger opens the file again, so it is never lost.
    /// </summary>
    public static class ILoggerFactory
    {
        private const string LogFileName = "NetHelp.log";
        private static readonly object s_lock = new object();
        private static readonly ILogger s_logger = new FileLogger();
        private static StreamWriter s_writer;

        public static void InitLogger()
        {
            lock (s_lock)
            {
                OpenWriter();
            }
        }

        public static ILogger GetLogger()
        {
            return s_logger;
        }

        public static void StopLogger()
        {
            lock (s_lock)
            {
                if (s_writer != null)
                {
                    s_writer.Dispose();
                    s_writer = null;
                }
            }
        }

        /// <summary>
        /// Empties every log file in the data path; a file that another program holds open is
        /// left as it is.
        /// </summary>
        public static void ClearLogs()
        {
            lock (s_lock)
            {
                StopLogger();
                foreach (string file in Directory.GetFiles(Paths.DataPath, "*.log"))
                {
                    try
                    {
                        File.WriteAllText(file, string.Empty);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private static void OpenWriter()
        {
            if (s_writer == null)
            {
                // Shared, so that a second copy of the program and the tracer can use the file too.
                var stream = new FileStream(Paths.DataPath + LogFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                s_writer = new StreamWriter(stream);
                s_writer.AutoFlush = true;
            }
        }

        private static void Write(string level, string message)
        {
            string logEntry = DateTime.Now.ToString("MM/dd HH:mm:ss.fff ") + Thread.CurrentThread.ManagedThreadId.ToString("X4") + ": " + level + ": " + message;
            lock (s_lock)
            {
                OpenWriter();
                // Each entry goes to the current end, whoever else wrote or emptied the file.
                s_writer.BaseStream.Seek(0, SeekOrigin.End);
                s_writer.WriteLine(logEntry);
            }
        }

        private class FileLogger : ILogger
        {
            public void LogInfo(string message)
            {
                Write("INFO", message);
            }

            public void LogError(string message)
            {
                Write("ERROR", message);
            }

            public void LogDebug(string message)
            {
                Write("DEBUG", message);
            }
        }
    }
}
