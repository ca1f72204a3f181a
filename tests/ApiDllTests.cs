/*
 * Integration tests that call the running api_dll over HTTP with an 'info' header from Info(user,
 * device). They check status codes, bodies and JSON fields against fixed expected values. Most
 * tests first post invite to open a session for the shared header. Tests that need a session of
 * their own use another device name, and the last test starts a second api_dll on its own port.
 * The collection attribute groups the class with the other "services" tests, so xUnit does not run
 * them in parallel.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// api_dll's jobs (A1-A14), called on the started api_dll with the 'info' header.
    /// </summary>
    [Collection("services")]
    public class ApiDllTests
    {
        /// <summary>
        /// The shared header is user "ana" on device "api-tests"; A12's collect test and A14 use
        /// other devices so that their sessions stay apart.
        /// </summary>
        private static readonly string _info = Info("ana", "api-tests");

        /// <summary>
        /// POSTs json to api/dll/&lt;route&gt;; a null info falls back to the shared header, and
        /// url lets A14 target its own api_dll.
        /// </summary>
        private static (HttpStatusCode Status, string Body) Dll(string route, string json, string info = null, string url = ApiDll)
        {
            return Send("POST", $"{url}/api/dll/{route}", json, ("info", info ?? _info));
        }

        /// <summary>
        /// A status other than 200 fails with the body as the message, so the server's error text
        /// shows in the test output.
        /// </summary>
        private static JObject Ok(string route, string json)
        {
            var (status, body) = Dll(route, json);
            Assert.True(status == HttpStatusCode.OK, body);
            return JObject.Parse(body);
        }

        /// <summary>
        /// Pos("Get") posts
        /// {"Method":{"Type":"POS","Subtype":"Get"},"Parameters":{"Type":"Miza","Value":"2"}}; the
        /// doubled braces are literal braces.
        /// </summary>
        private static JObject Pos(string subtype, string type = "Miza", string methodType = "POS")
        {
            return Ok("pos", $"{{\"Method\":{{\"Type\":\"{methodType}\",\"Subtype\":\"{subtype}\"}},\"Parameters\":{{\"Type\":\"{type}\",\"Value\":\"2\"}}}}");
        }

        /// <summary>
        /// Opens the session of that header with an empty body.
        /// </summary>
        private static void Invite(string info = null, string url = ApiDll)
        {
            Assert.Equal(HttpStatusCode.OK, Dll("invite", "", info, url).Status);
        }

        /// <summary>
        /// The text of each line of the receipt under invoice.data.
        /// </summary>
        private static string[] Rows(JObject response)
        {
            return response["invoice"]["data"].Select(r => (string)r["text"]).ToArray();
        }

        [Fact]
        public void A1_Test_answers_the_name()
        {
            Assert.Equal("{\"name\":\"ApiDll\"}", Send("GET", ApiDll + "/api/test").Body);
        }

        [Fact]
        public void A2_Time_takes_the_client_time_and_refuses_a_request_without_Content()
        {
            // A body without Content is refused with 400.
            Assert.Equal(HttpStatusCode.OK, Dll("time", "{\"Content\":\"2026-12-10 12:00:00.000\"}").Status);
            Assert.Equal(HttpStatusCode.BadRequest, Dll("time", "{}").Status);
        }

        [Fact]
        public void A3_A4_Invite_opens_the_session_of_that_user_and_device_only()
        {
            Invite();
            Assert.Equal("true", Send("GET", ApiDll + "/api/dll/session/isactive", null, ("info", _info)).Body);
            // The same user on device "other" has no session, so sessions are kept per user and
            // device.
            Assert.Equal("false", Send("GET", ApiDll + "/api/dll/session/isactive", null, ("info", Info("ana", "other"))).Body);
        }

        [Fact]
        public void A5_Connection_answers_the_connection_string_without_its_provider()
        {
            Invite();
            // Compared whole, so an extra key or a missing trailing ';' fails.
            Assert.Equal(@"Data Source=localhost\RENVILIO;Initial Catalog=Renvilio2026;User ID=renvilio;Password=renvilio;",
                (string)Ok("connection", "{\"Method\":{\"Type\":\"Connection\"}}")["connectionString"]);
        }

        [Fact]
        public void A6_A7_Navigation_answers_the_menu_tree_and_the_item_description()
        {
            Invite();
            var tree = Ok("navigation", "{\"Method\":{\"Type\":\"Navigation\",\"Subtype\":\"Hierarchy\"},\"Client\":\"Android\"}");
            Assert.Equal("Šifranti", (string)tree["navigation"]["children"][0]["label"]);
            Assert.Equal("SIF_ART", (string)tree["navigation"]["children"][0]["children"][0]["idName"]);

            var (status, body) = Dll("navigation", "{\"Method\":{\"Type\":\"Navigation\",\"Subtype\":\"Hierarchy\"},\"Client\":\"Symbian\"}");
            // Comparing a tuple checks status and message together; the unknown client "Symbian"
            // gets a Slovene 400.
            Assert.Equal((HttpStatusCode.BadRequest, "Neustrezna oznaka klienta (Navigation | Hierarchy)."), (status, body));

            var item = Ok("navigation/itemDescription", "{\"Method\":{\"Type\":\"Navigation\",\"Subtype\":\"ItemDescription\"},\"Id\":\"11\"}");
            Assert.Equal(("CodeList", "SIF_ART"), ((string)item["element"]["type"], (string)item["element"]["key"]));
        }

        [Fact]
        public void A8_CodeList_answers_parameter_groups_and_the_table()
        {
            Invite();
            var parameters = Ok("codelist", "{\"Method\":{\"Type\":\"CodeList\",\"Subtype\":\"Parameters\",\"Key\":\"SIF_ART\"},\"Page\":1,\"Parameters\":[]}");
            Assert.Equal(new[] { "Iskanje", "Filter" }, parameters["parameters"].Select(g => (string)g["label"]));

            var data = Ok("codelist", "{\"Method\":{\"Type\":\"CodeList\",\"Subtype\":\"Data\",\"Key\":\"SIF_ART\"},\"Page\":1," +
                                      "\"Parameters\":[{\"Code\":\"SKUP\",\"Type\":\"Select\",\"Value\":\"B\"}]}")["data"];
            // The column widths are checked in order; then the third row's third column carries
            // the value, alignment, bold flag and colours as "#RRGGBB".
            Assert.Equal(new[] { 190, 380, 152 }, data["columnWidths"].Select(w => (int)w));
            var price = data["rows"][2]["columns"][2];
            Assert.Equal(("3,50", "right", true, "#FF0000", "#FFFF00"), ((string)price["value"], (string)price["horizontalAlignment"],
                (bool)price["fontBold"], (string)price["foregroundColor"], (string)price["backgroundColor"]));
        }

        [Fact]
        public void A9_Cumulative_answers_parameter_groups_and_the_file_in_base64()
        {
            Invite();
            var parameters = Ok("cumulative", "{\"Method\":{\"Type\":\"Cumulative\",\"Subtype\":\"Parameters\",\"Key\":\"KUM_PRO\"},\"Parameters\":[]}");
            Assert.Equal("RadioGroup", (string)parameters["parameters"][1]["type"]);

            var data = Ok("cumulative", "{\"Method\":{\"Type\":\"Cumulative\",\"Subtype\":\"Data\",\"Key\":\"KUM_PRO\"}," +
                                        "\"Parameters\":[{\"Code\":\"URA\",\"Type\":\"HourPicker\",\"Value\":\"23:59\"}]}");
            // excelData is base64 of the file's UTF-8 bytes and is compared with the text of
            // promet.csv.
            Assert.Equal(DataFile("promet.csv"), Encoding.UTF8.GetString(Convert.FromBase64String((string)data["excelData"])));
        }

        [Fact]
        public void A10_End_answers_the_method()
        {
            Invite();
            Assert.Equal("KUM_PRO", (string)Ok("end", "{\"Method\":{\"Type\":\"End\",\"Key\":\"KUM_PRO\"}}")["method"]["key"]);
        }

        [Fact]
        public void A11_IdScanning_hands_the_ID_on_and_names_an_unknown_sex_or_document_in_Slovene()
        {
            Invite();
            // Fields shared by the three requests, which differ only in Sex and DocumentType:
            // Woman with Passport is accepted, while sex X and document Card are refused.
            string element = "\"FirstName\":\"Ana\",\"LastName\":\"Novak\",\"DocumentNumber\":\"PA1\",\"Country\":\"SVN\",\"DateOfBirth\":\"1990-05-01\"";
            Assert.Equal(HttpStatusCode.OK, Dll("idscanning", $"{{\"Method\":{{\"Type\":\"IdScanning\"}},\"Element\":{{{element},\"Sex\":\"Woman\",\"DocumentType\":\"Passport\"}}}}").Status);
            Assert.Equal((HttpStatusCode.BadRequest, "Neustrezna oznaka spola (IdScanning)."),
                Dll("idscanning", $"{{\"Method\":{{\"Type\":\"IdScanning\"}},\"Element\":{{{element},\"Sex\":\"X\",\"DocumentType\":\"Passport\"}}}}"));
            Assert.Equal((HttpStatusCode.BadRequest, "Neustrezen tip dokumenta (IdScanning)."),
                Dll("idscanning", $"{{\"Method\":{{\"Type\":\"IdScanning\"}},\"Element\":{{{element},\"Sex\":\"Man\",\"DocumentType\":\"Card\"}}}}"));
        }

        [Fact]
        public void A12_POS_answers_tables_customer_info_and_sorted_pairs()
        {
            Invite();
            // One status per table, in order; the third table's status is an empty string.
            Assert.Equal(new[] { "Occupied", "Active", "", "Vacant" }, Pos("Get")["get"].Select(t => (string)t["status"]));
            Assert.StartsWith("Podjetje d.o.o.|", (string)Pos("Get", "GetPOSKupec")["info"]);
            Assert.Equal("2026-00042", (string)Pos("LastInvoice")["info"]);
            Assert.Equal(new[] { "Gotovina", "Bon", "Kartica" }, Pos("PaymentMethods")["pairList"].Select(p => (string)p["label"]));
            Assert.Equal("Kava z mlekom", (string)Pos("Data")["data"]["rows"][0]["columns"][1]["value"]);
        }

        [Fact]
        public void A12_POS_makes_the_receipt_the_order_and_collects_the_last_invoice_again()
        {
            // A new device has issued no invoice, so COLLECTFAILED answers 200 with a null
            // invoice.
            string fresh = Info("ana", "collect-tests");
            Invite(fresh);
            var (status, body) = Dll("pos", "{\"Method\":{\"Type\":\"COLLECTFAILED\"},\"Parameters\":{\"Type\":\"x\"}}", fresh);
            Assert.Equal((HttpStatusCode.OK, JTokenType.Null), (status, JObject.Parse(body)["invoice"].Type)); // nothing to collect yet

            Invite();
            // Number 2026-00043 is one past the 2026-00042 that LastInvoice answers in the other
            // A12 test.
            var invoice = Pos("CreateInvoiceLocal");
            Assert.Equal("2026-00043", (string)invoice["invoice"]["invoiceNo"]);
            Assert.Equal(60, ((string)invoice["invoice"]["qrCode"]).Length);
            Assert.Contains("Znesek z DDV               12,10", Rows(invoice));
            // Receipt lines are 0 or 32 characters long; e.g. "Znesek z DDV" (12) plus 15 spaces
            // plus "12,10" (5) is 32. Lines starting with ZOI, EOR, Hvala or Račun izdal are left
            // out of the check.
            Assert.All(Rows(invoice).Where(r => !r.StartsWith("ZOI") && !r.StartsWith("EOR") && !r.StartsWith("Hvala") && !r.StartsWith("Račun izdal")),
                r => Assert.True(r.Length == 0 || r.Length == 32, r));

            // On the shared session, COLLECTFAILED now gives back exactly the rows of the invoice
            // just made.
            Assert.Equal(Rows(invoice), Rows(Pos("CreateInvoiceLocal", "x", "COLLECTFAILED")));
            // The recreated invoice is marked as copy 1.
            Assert.Contains("KOPIJA: 1", Rows(Pos("RecreateInvoiceLocal")));
            // An order has no ZOI line.
            Assert.DoesNotContain(Rows(Pos("SendOrderLocal")), r => r.StartsWith("ZOI"));
        }

        [Fact]
        public void A12_POS_formats_the_daily_report_and_downloads_the_file_in_code_page_1250()
        {
            Invite();
            // Daily report lines are padded the same way, with the label on the left and the
            // amount on the right.
            Assert.Contains("Gotovina                   60,00", Rows(Pos("ZObracun")));
            Assert.Contains("Obračun izdelal: Ana Novak", Rows(Pos("XObracun")));
            Assert.StartsWith("Empty", (string)Pos("ZObracunPonoviOdVceraj")["errorMessage"]);

            // Send is used instead of Ok because the answer is a file, not JSON.
            var (status, body) = Send("POST", ApiDll + "/api/dll/pos", "{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"File\"},\"Parameters\":{\"Type\":\"x\"}}", ("info", _info));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.StartsWith("\uFFFDtevilka;", body); // Š is 0x8A in code page 1250, no UTF-8
        }

        [Fact]
        public void A13_Batch_answers_the_POS_answers_as_an_array_and_400_on_any_failure()
        {
            Invite();
            // Answers come back as an array in request order, so index 1 is LastInvoice's.
            var answers = JArray.Parse(Dll("batch", "[{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"Info\"},\"Parameters\":{\"Type\":\"x\"}}," +
                                                    "{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"LastInvoice\"},\"Parameters\":{\"Type\":\"x\"}}]").Body);
            Assert.Equal("2026-00042", (string)answers[1]["info"]);
            // One unknown subtype fails the whole batch with a generic 400 message.
            Assert.Equal((HttpStatusCode.BadRequest, "Server error. please log in again."),
                Dll("batch", "[{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"Unknown\"},\"Parameters\":{\"Type\":\"x\"}}]"));
        }

        [Fact]
        public void A14_An_executor_failure_ends_the_session_and_a_call_without_session_is_refused()
        {
            string info = Info("ana", "restart-tests");
            Invite(info);
            // A 70000-character Parameters.Type; using its own device keeps the ended session from
            // affecting other tests.
            string tooLargeForRenvilio = new string('x', 70000);
            Assert.Equal((HttpStatusCode.InternalServerError, "Restart"),
                Dll("pos", $"{{\"Method\":{{\"Type\":\"POS\",\"Subtype\":\"Info\"}},\"Parameters\":{{\"Type\":\"{tooLargeForRenvilio}\"}}}}", info));
            // The same user and device, now with a normal request, is refused because the failure
            // ended the session.
            Assert.Equal((HttpStatusCode.InternalServerError, "Please log in again. Your client has been terminated."),
                Dll("pos", "{\"Method\":{\"Type\":\"POS\",\"Subtype\":\"Info\"},\"Parameters\":{\"Type\":\"x\"}}", info));
        }

        [Fact]
        public void A14_The_timer_removes_a_session_idle_past_its_lifetime()
        {
            // A second api_dll on port 50511 with its own settings, named in the form .NET
            // configuration reads from environment variables, where "__" stands for ":".
            using (var apiDll = Start("dotnet", "api_dll.dll", "api_dll", ("Address__Port", "50511"), ("Executor__Lifetime", "0"),
                       ("Executor__CleanupInterval", "1")))
            {
                // Waits until the new service answers before the invite.
                WaitFor("http://localhost:50511");
                Invite(_info, "http://localhost:50511");
                // With Lifetime 0 any session is past its lifetime; the 2.5-second wait gives the
                // cleanup, set to 1, time to run.
                Thread.Sleep(2500);
                Assert.Equal("false", Send("GET", "http://localhost:50511/api/dll/session/isactive", null, ("info", _info)).Body);
            }
        }
    }
}
