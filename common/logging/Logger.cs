/*
 * Writes a line with the local time to the millisecond and a bracketed title to the console, to a
 * file, or to both, as the flags choose.
 */
using System;
using System.IO;
using si.renvilio.next.common.build;

namespace si.renvilio.next.common.logging
{
    /// <summary>
    /// Writes timestamped lines to the console and/or a log file in the program's folder.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void Log(string title, string message, bool console = true, bool file = true, string fileName = "log.txt")
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{title}] {message}";
            if (console)
            {
                Console.WriteLine(line);
            }

            if (file)
            {
                // The lock serializes appends from threads in this process so that lines don't
                // mix. The file name is resolved inside the program folder.
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(Build.ProjectPath, fileName), line + Environment.NewLine);
                }
            }
        }
    }
}
