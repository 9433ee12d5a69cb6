/*
 * Appends timestamped lines to a log file beside the executing assembly; Init must run first, or
 * LogMessage returns false without writing.
 */
using System;
using System.IO;
using System.Reflection;

namespace CyroRix.Logging
{
    public static class Log
    {
        /// <summary>
        /// Set lazily on the first write from the assembly folder and the Init filename; once set
        /// it is kept, so a later Init with another name does not move the log.
        /// </summary>
        public static string LogPath { get; private set; }

        private static bool _doneInit = false;
        private static string _logFilename;

        public static void Init(string logFilename)
        {
            _logFilename = logFilename;
            _doneInit = true;
        }

        /// <summary>
        /// Write message to log file
        /// </summary>
        /// <returns>True if successfully wrote</returns>
        public static bool LogMessage(string message)
        {
            if (_doneInit == false)
            {
                return false;
            }

            bool success = true;
            // Any failure while opening or writing, such as a locked file, is caught and reported
            // as false.
            try
            {
                using (StreamWriter writer = GetLogWriter())
                {
                    DateTime now = DateTime.Now;
                    writer.Write("[{0} {1}] {2}\r\n", now.ToShortDateString(), now.ToLongTimeString(), message);
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }

        private static StreamWriter GetLogWriter()
        {
            if (String.IsNullOrEmpty(LogPath))
            {
                LogPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _logFilename);
            }

            FileStream file = File.OpenWrite(LogPath);
            // OpenWrite creates a missing file but does not truncate an existing one, so seeking
            // to the end appends after the existing text.
            file.Position = file.Length;
            return new StreamWriter(file);
        }
    }
}
