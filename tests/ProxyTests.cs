/*
 * Exercises proxy_local over HTTP alongside the shared api_dll and jalsavia: the title and
 * connection-string test endpoints, login and refresh with bearer tokens, dll calls forwarded with
 * the token, the registry and version lookups, and the UDP announcement of its port. Login is the
 * shared helper: it posts LOGIN, checks the token type and lifetime, and returns the access token
 * that later calls send as a Bearer header. Several tests start their own api_dll or proxy_local
 * on ports 50513 to 50517, with ports set through Address__Port-style environment values, and
 * dispose them at the end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using si.renvilio.next.common.networking;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// proxy_local's jobs (P1-P8) on the started proxy_local, api_dll, jalsavia and Renvilio stand-in.
    /// </summary>
    [Collection("services")]
    public class ProxyTests
    {
        private readonly Services _services;

        public ProxyTests(Services services)
        {
            _services = services;
        }

        /// <summary>
        /// The device tablet-7 is the one the direct api_dll call in the session test names in its
        /// info header, so both requests reach the same session.
        /// </summary>
        private const string LOGIN = "{\"UserName\":\"ana\",\"Password\":\"geslo123\",\"DeviceIdentifier\":\"tablet-7\"}";
        private const string PAYMENT_METHODS = "{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"PaymentMethods\"},\"Parameters\":{\"Type\":\"x\"}}";

        private static string Login()
        {
            var (status, body) = Send("POST", Proxy + "/api/login", LOGIN);
            // The body is the assertion message, so a failed login shows the server's answer.
            Assert.True(status == HttpStatusCode.OK, body);
            var token = JObject.Parse(body);
            Assert.Equal(("Bearer", 3600), ((string)token["token_type"], (int)token["expiresIn"]));
            return (string)token["access_token"];
        }

        [Fact]
        public void P1_Test_answers_the_title()
        {
            Assert.Equal("{\"title\":\"ProxyLocal\"}", Send("GET", Proxy + "/api/test").Body);
        }

        [Fact]
        public void P2_Test_answers_the_connection_string_for_one_request_and_keeps_no_session()
        {
            // The test endpoint answers the connection string as a JSON string, which is why the
            // body is parsed as a JToken before it is compared.
            var (status, body) = Send("POST", Proxy + "/api/test", "{\"UserName\":\"marko\",\"Password\":\"skrivnost\"}");
            Assert.Equal((HttpStatusCode.OK, @"Data Source=localhost\RENVILIO;Initial Catalog=Renvilio2026;User ID=renvilio;Password=renvilio;"),
                (status, (string)JToken.Parse(body)));
            // api_dll reports no active session for that user afterwards, so the check opened
            // none.
            Assert.Equal("false", Send("GET", ApiDll + "/api/dll/session/isactive", null, ("info", "{\"UserName\":\"marko\"}")).Body);
            // A missing UserName gives 400 with the model-state dictionary of field errors.
            Assert.Equal((HttpStatusCode.BadRequest, "{\"UserName\":[\"The User name field is required.\"]}"),
                Send("POST", Proxy + "/api/test", "{\"Password\":\"skrivnost\"}"));
        }

        [Fact]
        public void P3_P7_A_login_opens_the_session_that_the_token_reaches_through_the_proxy()
        {
            string token = Login();
            // The proxy must answer exactly what api_dll answers directly for the same user and
            // device, which shows that the token led to the session the login opened.
            var (status, body) = Send("POST", Proxy + "/api/dll/pos", PAYMENT_METHODS, ("Authorization", "Bearer " + token));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(body, Send("POST", ApiDll + "/api/dll/pos", PAYMENT_METHODS, ("info", Info("ana", "tablet-7"))).Body);
            Assert.Equal("Šifranti", (string)JObject.Parse(Send("POST", Proxy + "/api/dll/navigation",
                "{\"Method\":{\"Type\":\"Navigation\",\"Subtype\":\"Hierarchy\"},\"Client\":\"Web\"}",
                ("Authorization", "Bearer " + token)).Body)["navigation"]["children"][0]["label"]);
        }

        [Fact]
        public void P3_A_login_with_an_invalid_model_answers_the_model_error_and_one_without_device_a_token()
        {
            // Unlike the test endpoint, a login with an invalid model answers only the first
            // error, as a bare JSON string.
            Assert.Equal((HttpStatusCode.BadRequest, "\"The User name field is required.\""),
                Send("POST", Proxy + "/api/login", "{\"UserName\":\"\",\"Password\":\"x\",\"DeviceIdentifier\":\"t\"}"));
            // A login without DeviceIdentifier still succeeds.
            var (status, body) = Send("POST", Proxy + "/api/login", "{\"UserName\":\"ana\",\"Password\":\"geslo123\"}");
            Assert.True(status == HttpStatusCode.OK, body);
        }

        [Fact]
        public void P3_A3_An_invite_that_fails_in_the_executor_answers_its_message_and_the_login_no_token()
        {
            // api_dll whose settings name a jalsavia that does not answer
            string folder = Directory.CreateDirectory(Path.Combine(Bin, "api_dll_without_jalsavia")).FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "api_dll")))
            {
                // Overwrites files left by an earlier run of this test.
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }

            string settings = Path.Combine(folder, "appsettings.json");
            // Every 50502 in the copied settings becomes 1, so that address gets no answer.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("50502", "1"));
            // Double underscores in the environment names map to nested configuration keys. The
            // proxy's ApiDllAddress__Port points it at this api_dll.
            using (var apiDll = Start("dotnet", "api_dll.dll", "api_dll_without_jalsavia", ("Address__Port", "50516")))
            using (var proxy = Start("dotnet", "proxy_local.dll", "proxy_local", ("Address__Port", "50517"), ("ApiDllAddress__Port", "50516")))
            {
                WaitFor("http://localhost:50516");
                // api_dll answers the failed invite with 500 and the plain text Restart.
                Assert.Equal((HttpStatusCode.InternalServerError, "Restart"),
                    Send("POST", "http://localhost:50516/api/dll/invite", "", ("info", Info("ana", "tablet-7"))));
                WaitFor("http://localhost:50517");
                // The proxy turns that failure into 400 with the message as a JSON string, and
                // sends no token.
                Assert.Equal((HttpStatusCode.BadRequest, "\"Restart\""), Send("POST", "http://localhost:50517/api/login", LOGIN));
            }
        }

        [Fact]
        public void P4_P7_Refresh_gives_a_token_that_works_and_calls_without_a_valid_token_get_401()
        {
            // The refresh body is the new token as a JSON string. Its quotes are trimmed before it
            // is used as a Bearer value.
            var (status, body) = Send("GET", Proxy + "/api/refresh", null, ("Authorization", "Bearer " + Login()));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(HttpStatusCode.OK, Send("GET", Proxy + "/api/dll/session/isactive", null, ("Authorization", "Bearer " + body.Trim('"'))).Status);

            // The three requests below have no header, no token, and a token of the right shape
            // that isn't valid. All three must get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", Proxy + "/api/refresh").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", Proxy + "/api/dll/pos", PAYMENT_METHODS).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", Proxy + "/api/dll/pos", PAYMENT_METHODS, ("Authorization", "Bearer abc.def.ghi")).Status);
        }

        [Fact]
        public void P5_P6_SqlServer_comes_from_the_registry_and_the_version_from_runner_local()
        {
            Assert.Equal(@"localhost\RENVILIO", Send("GET", Proxy + "/api/sqlserver").Body);
            // The answer must equal the version file byte for byte, since nothing is trimmed.
            Assert.Equal(System.IO.File.ReadAllText(System.IO.Path.Combine(Repo, "runner_local", "resources", "version.txt")),
                Send("GET", Proxy + "/api/version").Body);
        }

        [Fact]
        public void P8_The_proxy_announces_its_address_on_the_broadcast_port_and_that_port_on_loopback_and_sets_the_mode()
        {
            Assert.Contains("Renvilio mode has been set to DLL", _services.JalsaViaProcess.Output);
            // The message on 50521 carries only a port number. Listening on that port then yields
            // an address ending in :50500, the shared proxy's port.
            string port = new BroadcastReceiver(50521).Receive(5);
            Assert.Matches(@"^\d+$", port);
            Assert.EndsWith(":50500", new BroadcastReceiver(int.Parse(port)).Receive(5));
        }

        [Fact]
        public void P8_A_second_proxy_finds_the_broadcast_port_taken_or_not_bindable_and_picks_a_free_one()
        {
            // The shared proxy already uses the first broadcast port, so a second one must log a
            // different port between 19355 and 19454.
            using (var second = Start("dotnet", "proxy_local.dll", "proxy_local", ("Address__Port", "50513")))
            {
                WaitFor("http://localhost:50513");
                var port = Regex.Match(second.Output, @"BROADCAST PORT SET TO (\d+)");
                Assert.True(port.Success, second.Output);
                Assert.InRange(int.Parse(port.Groups[1].Value), 19355, 19454);
                Assert.NotEqual("19355", port.Groups[1].Value);
            }

            // With 19355 held by a socket that doesn't allow reuse, the third proxy must log
            // another port.
            using (new UdpClient(19355)) // bound without address reuse
            using (var third = Start("dotnet", "proxy_local.dll", "proxy_local", ("Address__Port", "50514")))
            {
                WaitFor("http://localhost:50514");
                var port = Regex.Match(third.Output, @"BROADCAST PORT SET TO (\d+)");
                Assert.True(port.Success, third.Output);
                Assert.NotEqual("19355", port.Groups[1].Value);
            }
        }

        [Fact]
        public void P8_A_proxy_without_network_keeps_running()
        {
            // its own network namespace, whose only interface (loopback) is down
            using (var isolated = Start("unshare", "-n dotnet proxy_local.dll", "proxy_local", ("Address__Port", "50515")))
            {
                // Polls at most 80 × 250 ms = 20 seconds for the log line, and stops as soon as it
                // appears.
                for (int i = 0; i < 80 && !isolated.Output.Contains("BROADCAST PORT SET TO"); i++)
                {
                    Thread.Sleep(250);
                }

                Thread.Sleep(3000); // it broadcasts at once and sets jalsavia's mode a second later
                // The output is the assertion message, so an unexpected exit shows why.
                Assert.False(isolated.Process.HasExited, isolated.Output);
                Assert.Contains("BROADCAST PORT SET TO", isolated.Output);
            }
        }
    }
}
