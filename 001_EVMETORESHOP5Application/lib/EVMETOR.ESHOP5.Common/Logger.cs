/*
 * Builds each entry from a millisecond timestamp, a bracketed level and the text, and appends it
 * to the file for that day. Each public overload only picks the level, and turns an exception into
 * text, before passing to Write. One static lock serialises folder creation and appends across the
 * threads of this process.
 */
using System;
using System.IO;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes log lines to one file per day, log/yyyy-MM-dd.log under the application folder.
    /// Logging never throws: a line that cannot be written is dropped.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(Exception ex)
        {
            // Convert.ToString turns a null exception into an empty string, so the entry is still
            // written, with empty text.
            Write("ERROR", Convert.ToString(ex));
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message + Environment.NewLine + ex);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Debug(Exception ex)
        {
            Write("DEBUG", Convert.ToString(ex));
        }

        private static void Write(string level, string text)
        {
            try
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory + "log";
                // One timestamp serves both the line and the file name, so an entry made just
                // before midnight goes into that day's file.
                DateTime now = DateTime.Now;
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, level, text, Environment.NewLine);
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, now.ToString("yyyy-MM-dd") + ".log"), line, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }
    }
}
