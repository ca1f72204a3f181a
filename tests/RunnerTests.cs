/*
 * Starts runner_local under Mono inside xvfb-run, with a temporary registry file passed through
 * RENVILIO_REGISTRY, and judges it by what it appends to its log file during a fixed wait. Run
 * records the log's length before the start and reads only what comes after it, so lines from
 * earlier runs don't count. It also returns whether the runner was still running when the wait
 * ended. Before each start, it passes each of the three service names to FirstStart.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// runner_local's jobs (R1-R3) under Mono and Xvfb, without the services of the collection "services": it starts
    /// them itself; its log tells what it did.
    /// </summary>
    [Collection("runner")]
    public class RunnerTests
    {
        private static readonly string _log = Path.Combine(Bin, "runner_local", "log.txt");

        /// <returns>What runner_local logged within the given seconds, and whether it still runs (a dialog is open).</returns>
        private static (string Log, bool Running) Run(string arguments, string registry, int seconds = 10)
        {
            // The read offset is 0 when no log exists yet.
            long logged = File.Exists(_log) ? new FileInfo(_log).Length : 0;
            string registryFile = Path.GetTempFileName();
            // The registry file holds name=value lines, as the tests show.
            File.WriteAllText(registryFile, registry);
            Array.ForEach(new[] { "jalsavia", "api_dll", "proxy_local" }, FirstStart);
            using (var runner = Start("xvfb-run", "-a mono runner_local.exe " + arguments, "runner_local", ("RENVILIO_REGISTRY", registryFile)))
            {
                Thread.Sleep(seconds * 1000);
                bool running = !runner.Process.HasExited;
                // FileShare.ReadWrite lets the log be read while the runner may still hold it open
                // for writing.
                using (var log = new FileStream(_log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    log.Seek(logged, SeekOrigin.Begin);
                    return (new StreamReader(log).ReadToEnd(), running);
                }
            }
        }

        [Fact]
        public void R1_R3_With_all_options_it_logs_the_arguments_without_the_password_and_starts_and_checks_the_services()
        {
            // The wait is 15 seconds, to give it time to start and check all three services.
            var (log, running) = Run(@"--SqlServer localhost\RENVILIO --SqlPassword Skrivno1 --Fiscalization 1 --FilePath /tmp/renvilio", "rtcoff=0", 15);
            // The password is logged as ***, and the backslash appears doubled as a JSON escape.
            Assert.Contains(@"""ProxyLocal"":""/SqlServer=localhost\\RENVILIO /SqlPassword=*** /Fiscalization=1 /FilePath=/tmp/renvilio""", log);
            Assert.DoesNotContain("Skrivno1", log);
            Assert.Contains("[Tests] jalsavia: {\"name\":\"JalsaVia\"}", log);
            Assert.Contains("[Tests] api_dll: {\"name\":\"ApiDll\"}", log);
            Assert.Contains("[Tests] proxy_local: {\"title\":\"ProxyLocal\"}", log);
            Assert.True(running);
        }

        [Fact]
        public void R1_Values_come_from_the_registry_and_a_missing_one_or_a_bad_option_stops_it_with_a_dialog()
        {
            // With no arguments, SqlServer and FilePath come from the registry values SQLServer
            // and Pot.
            Assert.Contains(@"""ProxyLocal"":""/SqlServer=db\\R /FilePath=/srv/renvilio""", Run("", "SQLServer=db\\R\nPot=/srv/renvilio", 4).Log);

            var (log, running) = Run("--FilePath /tmp/renvilio", "Pot=/tmp/renvilio", 6);
            // SqlServer is missing from both the arguments and the registry, so the Slovene
            // message is logged and the runner stays open.
            Assert.Contains("[SQL Server] Podatka ni v registru / ni podan kot argument ob zagonu programa.", log);
            Assert.True(running);
            Assert.Contains("[Exception] UnknownOptionError: Bogus", Run("--Bogus 1", "", 6).Log);
        }

        [Fact]
        public void R2_rtcoff_minus_one_stops_it_before_the_tray_starts_the_services()
        {
            // rtcoff=-1 still logs the arguments, but no [Tests] line appears.
            var (log, running) = Run("", "SQLServer=db\nPot=/tmp/renvilio\nrtcoff=-1");
            Assert.Contains("[Arguments]", log);
            Assert.DoesNotContain("[Tests]", log);
            Assert.True(running);
        }
    }
}
