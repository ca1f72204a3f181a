/*
 * Drives jalsavia end to end over HTTP and through its in-process RenvilioInstanceManager: the
 * name check, setting the pool mode and then asking for an instance, the clean-up of processes
 * listed by an earlier run, and the DLL-mode login check. Most tests use the jalsavia process of
 * the shared "services" fixture and read its captured output to count the mode-set log lines. One
 * test starts its own jalsavia on port 50512 in a fresh temporary working folder, so it sees a
 * start with no mode set and with the id list that the test wrote there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using common.exceptions;
using jalsavia.renvilio;
using si.renvilio.next.common.exceptions;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// jalsavia's jobs (J1-J5) on the started jalsavia (KRNEKI) and the Renvilio stand-in.
    /// </summary>
    [Collection("services")]
    public class JalsaviaTests
    {
        private readonly Services _services;

        public JalsaviaTests(Services services)
        {
            _services = services;
        }

        [Fact]
        public void J1_Test_answers_the_name()
        {
            Assert.Equal("{\"name\":\"JalsaVia\"}", Send("GET", JalsaVia + "/api/test").Body);
        }

        [Fact]
        public void J2_J3_J4_After_the_mode_is_set_get_instance_answers_the_running_KRNEKI_instance()
        {
            // Counts the log lines before the call, because the shared process may already have
            // logged a mode set (the proxy sets it too). The check after the pause then expects
            // exactly one more.
            int modesSet = Regex.Matches(_services.JalsaViaProcess.Output, "Renvilio mode has been set to DLL").Count;
            Assert.Equal(HttpStatusCode.OK, Send("GET", JalsaVia + "/api/pool/set-mode", null, ("mode", "DLL")).Status);
            // Gives the process time to write its log line before the output is read again.
            Thread.Sleep(500);
            Assert.Equal(modesSet + 1, Regex.Matches(_services.JalsaViaProcess.Output, "Renvilio mode has been set to DLL").Count);
            // The instance comes back as the bare body text, not as JSON.
            Assert.Equal("KRNEKI", Send("GET", JalsaVia + "/api/pool/get-instance", null,
                ("executorIdentifier", "dev1ana"), ("info", Info("ana", "dev1"))).Body);
            Assert.Equal("NOT SUPPORTED ON KRNEKI", Send("GET", JalsaVia + "/api/pool/get-version").Body);
        }

        [Fact]
        public void J3_J5_A_new_jalsavia_kills_the_Renvilios_of_an_earlier_run_and_refuses_instances_before_the_mode()
        {
            // A unique working folder, so the open_renvilio_processes.txt written below is the one
            // this jalsavia reads and is expected to remove.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var renvilio = new ProcessStartInfo(Path.Combine(Bin, "Renvilio", "Renvilio"), "###############DLL######STARI###") { RedirectStandardOutput = true };
            using (var leftOver = Process.Start(renvilio))
            using (var other = Process.Start("sleep", "300"))
            {
                // a Renvilio of the earlier run, and an id that another program has since
                File.WriteAllText(Path.Combine(folder, "open_renvilio_processes.txt"), " " + leftOver.Id + " " + other.Id);
                var start = new ProcessStartInfo("dotnet", Path.Combine(Bin, "jalsavia", "jalsavia.dll"))
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                // The listen address is passed through the environment as the urls setting, away
                // from the shared jalsavia's port.
                start.Environment["urls"] = "http://localhost:50512";
                using (var jalsavia = Process.Start(start))
                {
                    WaitFor("http://localhost:50512");
                    // No mode has been set on this new process, so get-instance must fail with
                    // 500.
                    Assert.Equal(HttpStatusCode.InternalServerError, Send("GET", "http://localhost:50512/api/pool/get-instance", null,
                        ("executorIdentifier", "dev1ana"), ("info", Info("ana", "dev1"))).Status);
                    // The listed leftover process must end within 5 seconds, which shows that
                    // jalsavia killed it.
                    Assert.True(leftOver.WaitForExit(5000));
                    // The other listed id must still run after a second, so jalsavia left it
                    // alone. The test then kills it itself.
                    Assert.False(other.WaitForExit(1000));
                    other.Kill();
                    Assert.False(File.Exists(Path.Combine(folder, "open_renvilio_processes.txt")));
                    // Kill(true) ends the whole process tree, including anything jalsavia started.
                    jalsavia.Kill(true);
                }
            }
        }

        [Fact]
        public async Task J3_J4_A_version_and_a_login_check_asked_of_one_instance_at_once_each_get_their_own_answer()
        {
            // The version request starts first. The 200 ms delay lets the login request arrive
            // while it may still be running on the same KRNEKI instance.
            var version = Task.Run(() => RenvilioInstanceManager.rtcPoolInterface.Version("KRNEKI"));
            await Task.Delay(200);
            var login = Task.Run(() => RenvilioInstanceManager.rtcPoolInterface.ChangeUser("KRNEKI", "ana", "napacno"));
            // Each task must get its own answer: the trimmed content of version.txt for the
            // version request, and the wrong-password code for the login.
            Assert.Equal((DataFile("version.txt").Trim(), RenvilioException.LOGIN_WRONG_PASSWORD), (await version, await login));
        }

        [Fact]
        public void J3_The_login_check_of_DLL_mode_accepts_the_right_password_only()
        {
            var instance = RenvilioInstance.InstanceWithKRNEKI();
            // The right password must pass without throwing.
            RenvilioInstanceManager.AuthenticateInstance(instance, "ana", "geslo123");

            var wrong = Assert.Throws<RenvilioLoginException>(() => RenvilioInstanceManager.AuthenticateInstance(instance, "ana", "napacno"));
            // The exception message is the text that GET_LOGIN_ERROR builds from the code.
            Assert.Equal(RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_WRONG_PASSWORD), wrong.Message);
            var unknown = Assert.Throws<RenvilioLoginException>(() => RenvilioInstanceManager.AuthenticateInstance(instance, "nihce", "x"));
            // GET_CONCRETE_ERROR pulls the Slovene text for an unknown user out of the message.
            Assert.Equal("Uporabnik ne obstaja.", RenvilioException.GET_CONCRETE_ERROR(unknown.Message));
        }
    }
}
