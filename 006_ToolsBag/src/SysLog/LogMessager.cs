/*
 * Writes timestamped log lines through one static Write method that the three level helpers call.
 * Each line is appended to a file named by the local date inside the error-log folder, which is
 * created if missing. Appends are serialized by a lock. Any failure, such as a folder or file that
 * cannot be written, is swallowed, so logging never throws into callers.
 */
namespace ToolsBag.SysLog
{
    using System;
    using System.IO;
    using ToolsBag.Tool;

    /// <summary>
    /// 日志记录：每天一个文件，写在错误日志目录下
    /// </summary>
    public class LogMessager
    {
        public enum LogMessageType
        {
            Info,
            Debug,
            Error,
            Trace
        }

        private static readonly object lockLog = new object();

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }

        public static void WriteError(string message)
        {
            Write(message, LogMessageType.Error);
        }

        /// <summary>
        /// 写一行日志；日志写不出时不影响调用者
        /// </summary>
        public static void Write(string message, LogMessageType type)
        {
            try
            {
                string folder = Tools.GetErrorLogPath();
                string path = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                // A line looks like "14:03:07.512 [Error] message" and ends with the platform
                // newline.
                string line = string.Format("{0} [{1}] {2}{3}", DateTime.Now.ToString("HH:mm:ss.fff"), type, message, Environment.NewLine);
                // The lock serializes appends only among threads of this process.
                lock (lockLog)
                {
                    File.AppendAllText(path, line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
