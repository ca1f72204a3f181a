/*
 * Merges or deletes the log files of several server projects under the solution path. Main picks
 * the mode from its arguments. To aggregate, it reads and tags every line with its project, marks
 * lines carrying a timestamp as entry starts, and folds the lines that follow into the entry
 * above. It then sorts the entries by timestamp, filters them by substring and prints them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using si.renvilio.next.common;
using si.renvilio.next.common.build;
using System.Globalization;

namespace si.renvilio.next.log_aggregator
{
    class Program
    {
        static private bool delete = true;
        static private string filter = "";
        static string solution_path = Build.SolutionPath;

        /// <summary>
        /// Project subfolders of the solution path; each is read for log.txt, log2.txt and
        /// serilog.txt, in that order.
        /// </summary>
        static string[] server_projects =
            new string[] { "api_dll", "proxy_local", "jalsavia" };

        static void Main(string[] args)
        {
            // args[0] is never read: a second argument "d" selects deletion, anything else
            // aggregation, and a filter is taken only when exactly three arguments are given.
            if (args.Length > 1 && args[1] == "d")
            {
                delete = true;
            } else
            {
                delete = false;
            }
            if (args.Length == 3)
            {
                filter = args[2];
            }
            
            if (delete)
            {
                DeleteAllLogs();
            }
            else
            {
                // The filter is matched against the formatted entry, timestamp header included;
                // the default empty filter matches every entry.
                List<string> modified_lines = AggregateLogs().Select(x => x.ToString()).Where(x => x.Contains(filter)).ToList();
                Console.WriteLine(String.Join("\n", modified_lines));
            }
            

            Console.ReadLine();
            
        }

        static private void DeleteAllLogs()
        {
            for (int i = 0; i < server_projects.Length; i++)
            {
                TryDelete(Path.Combine(solution_path, server_projects[i], "log.txt"));
                TryDelete(Path.Combine(solution_path, server_projects[i], "log2.txt"));
                TryDelete(Path.Combine(solution_path, server_projects[i], "serilog.txt"));
            }
            TryDelete(Path.Combine(solution_path, "aggregated_log.txt"));
        }

        static List<LogEntry> AggregateLogs()
        {
            List<string> all_lines = ParseLogsAndPrependProjectName();
            Console.WriteLine(String.Format("Parse {0} log lines", all_lines.Count));
            bool[] is_start_of_log = FindLogEntryStartLines(all_lines);
            Console.WriteLine("Find lines on which log entries started");
            List<LogEntry> log_entries = GroupLogEntries(all_lines, is_start_of_log);
            Console.WriteLine(String.Format("Group individual lines into {0} log entries", log_entries.Count));

            // Entries without a parsed timestamp carry the default DateTime and sort first;
            // List.Sort is not stable, so equal timestamps may swap order.
            log_entries.Sort(new LogEntry.TimestampComparer());
            Console.WriteLine("Sorted log entries by timestamp");
            return log_entries;
            
        }
        
        static List<LogEntry> GroupLogEntries(List<String> all_lines, bool[] is_start_of_log)
        {
            var strings = GroupLogEntryStrings(all_lines, is_start_of_log);
            List<LogEntry> log_entries = new List<LogEntry>();
            for (int i = 0; i < strings.Count; i++)
            {
                string content = strings[i];
                TryParseDatetimeOutOfLine(content, out DateTime timestamp);
                log_entries.Add(new LogEntry(timestamp, content));
            }
            return log_entries;
        }

        static List<string> GroupLogEntryStrings(List<String> all_lines, bool[] is_start_of_log)
        {
            List<string> strings = new List<string>();
            int last_start = 0;
            for (int i = 1; i < all_lines.Count; i++)
            {
                // If this runs off the end, i equals the line count, the group reaches the last
                // line and the tail check adds nothing.
                while(i != is_start_of_log.Length && !is_start_of_log[i]){
                    i++;
                }
                List<string> group_lines = new List<string>();
                for (int j = last_start; j < i; j++)
                {
                    group_lines.Add(all_lines[j]);
                }
                
                strings.Add(String.Join("\n", group_lines.ToArray()));
                last_start = i;
            }
            // Also covers a single line, which the loop never visits; an empty list yields no
            // groups.
            if (last_start < all_lines.Count)
            {
                strings.Add(String.Join("\n", all_lines.GetRange(last_start, all_lines.Count - last_start).ToArray()));
            }
            return strings;
        }
        
        static bool[] FindLogEntryStartLines(List<String> all_lines)
        {
            return all_lines.Select(x => TryParseDatetimeOutOfLine(x, out _)).ToArray();
        }
        
        static List<string> ParseLogsAndPrependProjectName()
        {
            List<string> all_lines = new List<string>();
            for (int i = 0; i < server_projects.Length; i++)
            {
                // The delegate captures i but runs within this iteration, so it reads the current
                // project. A missing or unreadable file yields no lines.
                Func<string, List<string>> read_and_catch = delegate (string logfile)
                {
                    string[] log_file_contents = new String[0];
                    try
                    {
                        log_file_contents = File.ReadAllLines(Path.Combine(solution_path, server_projects[i], logfile));
                    }
                    catch(Exception)
                    {
                    }
                  
                    return new List<string>(log_file_contents);
                };
                List<string> lines = read_and_catch("log.txt");
                lines.AddRange(read_and_catch("log2.txt"));
                lines.AddRange(read_and_catch("serilog.txt"));
                // Prepend project name
                lines = lines.Select(x => "[" + server_projects[i] + "] " + x).ToList();
                all_lines.AddRange(lines);
            }

            return all_lines;
        }

        static bool TryParseDatetimeOutOfLine(string line, out DateTime result)
        {
            String format1 = "yyyy-MM-dd HH:mm:ss";
            // Scanning starts at the first ']', which on tagged lines closes the project prefix;
            // with "[api_dll] " it is at index 8, and a timestamp right after the space is found
            // at i = 10.
            int start_index = line.IndexOf(']');
            // Only start positions below 30 are tried.
            for (int i = start_index; i < Math.Min(30, line.Length - format1.Length); i++)
            {
                String proposed_string = line.Substring(i, format1.Length);
                if (DateTime.TryParseExact(proposed_string, format1, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime try_result1)){
                    // now, try with longer format
                    result = try_result1;
                    // Retries the same position with four more characters to get milliseconds; on
                    // failure the seconds-precision value stays.
                    if (line.Length >= i + format1.Length + 4 &&
                        DateTime.TryParseExact(line.Substring(i, format1.Length + 4), format1 + ".fff", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime try_result2))
                    {
                        result = try_result2;
                    }
                    return true;
                }
            }

            result = new DateTime();
            return false;
        }

        static void TryDelete(String path)
        {
            try
            {
                // Errors are printed and skipped so the remaining files are still tried.
                File.Delete(path);
            }
            catch(Exception e)
            {
                Console.WriteLine("on TryDelete:" + e.Message);
            }
        }
    
    
    }

}
