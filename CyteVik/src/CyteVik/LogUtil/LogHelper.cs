/*
 * Appends timestamped lines to one file per day in the Log folder under the base directory. It
 * also deletes files whose last-write time is older than KeepDays. Writing and cleanup take the
 * same lock, so within this class a file is not deleted while a line is being appended to it.
 */
using System;
using System.IO;

namespace CyteVik.LogUtil
{
    /// <summary>
    /// 日志帮助类,按日期写入程序目录下的Log文件夹
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// 日志保留天数
        /// </summary>
        public static int KeepDays = 30;

        public static string LogDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void LogInfo(string msg)
        {
            Write("INFO", msg);
        }

        public static void LogError(string msg)
        {
            Write("ERROR", msg);
        }

        public static void LogError(string msg, Exception ex)
        {
            // The exception's ToString goes on the next line, so its type, message and stack trace
            // land in the same entry.
            Write("ERROR", msg + Environment.NewLine + ex);
        }

        /// <summary>
        /// 删除超过保留天数的日志文件
        /// </summary>
        public static void CleanUPLogFiles()
        {
            lock (_lock)
            {
                if (!Directory.Exists(LogDirectory))
                    return;
                foreach (var file in Directory.GetFiles(LogDirectory, "*.log"))
                {
                    // Local times are compared. With KeepDays 30, a file last written 31 days ago
                    // is deleted and one written 29 days ago is kept.
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-KeepDays))
                        File.Delete(file);
                }
            }
        }

        private static void Write(string level, string msg)
        {
            // Any failure while writing is swallowed, so a logging call does not throw to its
            // caller.
            try
            {
                lock (_lock)
                {
                    // CreateDirectory does nothing when the folder exists, so each write can call
                    // it.
                    Directory.CreateDirectory(LogDirectory);
                    // The date is read on every call, so lines written after midnight go to the
                    // next day's file. Each line looks like "14:03:07.125 [INFO] text".
                    File.AppendAllText(Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        $"{DateTime.Now:HH:mm:ss.fff} [{level}] {msg}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
