/*
 * Holds one aggregated log entry, its timestamp and full text, with a printable form and a
 * comparer that orders entries by timestamp.
 */
using System;
using System.Collections.Generic;

namespace si.renvilio.next.log_aggregator
{
    public class LogEntry
    {
        public DateTime timestamp;
        public string content;
        public LogEntry(DateTime timestamp, string content)
        {
            this.timestamp = timestamp;
            this.content = content;
        }

        /// <summary>
        /// Hides rather than overrides object.ToString, so only calls through a LogEntry-typed
        /// reference use this format.
        /// </summary>
        public new string ToString()
        {
            return "[" + this.timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + "]\n" + this.content;
        }

        public class TimestampComparer : IComparer<LogEntry>
        {
            public int Compare(LogEntry x, LogEntry y)
            {
                return DateTime.Compare(x.timestamp, y.timestamp);
            }
        }
    }
}
