/*
 * Runs the log_aggregator program as a child process and checks what it prints. One test filters
 * the shared services' logs by a unique marker. The other gives it a temporary solution folder of
 * per-program log files, checks that they are merged in time order, and checks that the d option
 * deletes them. Aggregate is the single helper both tests use. Its solution argument decides which
 * folder's log_aggregator.dll runs, and so which logs it reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// log_aggregator's jobs (L1, L2).
    /// </summary>
    [Collection("services")]
    public class LogAggregatorTests
    {
        private static string Aggregate(string solution, string arguments)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(solution, "log_aggregator", "log_aggregator.dll") + " " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            using (var aggregator = Process.Start(start))
            {
                // Closing standard input at once makes any read from the console return end of
                // input instead of blocking the test.
                aggregator.StandardInput.Close();
                // Reading all output before WaitForExit keeps the child from stalling on a full
                // output pipe.
                string output = aggregator.StandardOutput.ReadToEnd();
                aggregator.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void L1_It_prints_the_filtered_entries_of_the_services_logs_each_marked_with_its_program()
        {
            // A fresh marker, so only the entry this test writes matches the filter.
            string marker = Guid.NewGuid().ToString();
            Send("POST", ApiDll + "/api/dll/time", $"{{\"Content\":\"{marker}\"}}", ("info", Info("ana", "logs")));
            // The marker goes last in the arguments and is the text the entries are filtered by.
            string output = Aggregate(Bin, "x n " + marker);
            // Expected shape: a bracketed timestamp line with milliseconds, then the entry line
            // prefixed with its program folder name [api_dll].
            Assert.Matches(@"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]\n\[api_dll\] .* \[TIME\] CLIENT " + marker, output);
        }

        [Fact]
        public void L1_L2_It_merges_the_logs_sorted_by_time_and_deletes_them()
        {
            string solution = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // Copies the aggregator's binaries, so it runs against only the logs written below.
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "log_aggregator")))
            {
                Directory.CreateDirectory(Path.Combine(solution, "log_aggregator"));
                File.Copy(file, Path.Combine(solution, "log_aggregator", Path.GetFileName(file)));
            }

            Directory.CreateDirectory(Path.Combine(solution, "api_dll"));
            Directory.CreateDirectory(Path.Combine(solution, "jalsavia"));
            // The api_dll entry has a continuation line without a timestamp. The expected output
            // keeps it under the same entry and also prefixes it with [api_dll].
            File.WriteAllText(Path.Combine(solution, "api_dll", "serilog.txt"), "2026-12-10 10:00:02.000 +01:00 [INF] second\nits second line\n");
            // This jalsavia line has no offset and is 500 ms earlier, so it must come out first
            // even though its file belongs to another program.
            File.WriteAllText(Path.Combine(solution, "jalsavia", "log.txt"), "2026-12-10 10:00:01.500 [Test] first\n");
            // An empty aggregated_log.txt is created so that its deletion can be checked too.
            File.WriteAllText(Path.Combine(solution, "aggregated_log.txt"), "");

            Assert.Contains("[2026-12-10 10:00:01.500]\n[jalsavia] 2026-12-10 10:00:01.500 [Test] first\n" +
                            "[2026-12-10 10:00:02.000]\n[api_dll] 2026-12-10 10:00:02.000 +01:00 [INF] second\n[api_dll] its second line",
                Aggregate(solution, "x"));

            // With the d option, all three log files must be gone afterwards.
            Aggregate(solution, "x d");
            Assert.False(File.Exists(Path.Combine(solution, "api_dll", "serilog.txt")));
            Assert.False(File.Exists(Path.Combine(solution, "jalsavia", "log.txt")));
            Assert.False(File.Exists(Path.Combine(solution, "aggregated_log.txt")));
        }
    }
}
