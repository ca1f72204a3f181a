/*
 * Starts the built service programs as child processes for the tests and shuts them down
 * afterwards, through a fixture that xunit shares across one test collection. The constructor
 * launches each program with Start, which runs FirstStart, sets up its environment and wraps the
 * process in Running to capture output. It then polls each service's /api/test with WaitFor so
 * later programs start only once their dependencies answer. Tests then use Send, Info and DataFile
 * against the fixed loopback URLs, and Dispose kills every started process tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using si.renvilio.next.common.build;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_proxy_standard.models;
using Xunit;

// runner_local starts the services on the same ports, so no two collections run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Starts the built programs from bin/ as the README does: the Renvilio stand-in (guid KRNEKI),
    /// jalsavia (KRNEKI), api_dll and proxy_local, on their loopback ports.
    /// </summary>
    public sealed class Services : IDisposable
    {
        public const string ApiDll = "http://localhost:50501";
        public const string JalsaVia = "http://localhost:50502";
        public const string Proxy = "http://localhost:50500";

        public static readonly string Bin = Build.SolutionPath;
        public static readonly string Repo = Path.GetDirectoryName(Bin);
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Holds every started program in start order, so Dispose stops all of them, including the
        /// one also exposed as JalsaViaProcess.
        /// </summary>
        private readonly List<Running> _running = new List<Running>();

        public Services()
        {
            _running.Add(Start("dotnet", "Renvilio.dll ###############DLL######KRNEKI###", "Renvilio"));
            // The extra pair is applied after LANG and PATH, so it is added to this process's
            // environment or overrides a variable of the same name.
            JalsaViaProcess = Start("dotnet", "jalsavia.dll", "jalsavia", ("KRNEKI", "true"));
            _running.Add(JalsaViaProcess);
            _running.Add(Start("dotnet", "api_dll.dll", "api_dll"));
            // The first program is never polled. jalsavia and api_dll must answer before
            // proxy_local is started.
            WaitFor(JalsaVia);
            WaitFor(ApiDll);
            _running.Add(Start("dotnet", "proxy_local.dll", "proxy_local"));
            WaitFor(Proxy);
            Thread.Sleep(2000); // proxy_local sets jalsavia's mode a second after its start
        }

        /// <summary>
        /// Exposed so tests can read jalsavia's captured Output or reach its Process.
        /// </summary>
        public Running JalsaViaProcess { get; }

        /// <summary>
        /// A started program and what it printed.
        /// </summary>
        public sealed class Running : IDisposable
        {
            private readonly StringBuilder _output = new StringBuilder();

            public Running(ProcessStartInfo info)
            {
                Process = Process.Start(info);
                // The handlers run on thread-pool threads while tests may read Output, so both
                // streams append under the same lock. At end of stream e.Data is null, which
                // appends an empty line.
                Process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                Process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                // Reading starts only after the handlers are attached. Until then, output waits in
                // the redirected pipes.
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }

            public Process Process { get; }

            public string Output
            {
                get { lock (_output) return _output.ToString(); }
            }

            public void Dispose()
            {
                // Kill(true) also ends the process's descendants, and WaitForExit blocks until the
                // exit so ports are released before the next run.
                Process.Kill(true);
                Process.WaitForExit();
            }
        }

        /// <summary>
        /// Starts a program in bin/&lt;folder&gt; with stubs/ first on PATH, after the README's first-start step.
        /// </summary>
        public static Running Start(string fileName, string arguments, string folder, params (string Name, string Value)[] environment)
        {
            string path = Path.Combine(Bin, folder);
            FirstStart(folder);

            var info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = path,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.Environment["LANG"] = "sl_SI.UTF-8";
            // ":" is the Unix PATH separator. Putting stubs first makes executables there shadow
            // same-named ones later on PATH.
            info.Environment["PATH"] = Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            foreach (var (name, value) in environment)
            {
                info.Environment[name] = value;
            }

            return new Running(info);
        }

        /// <summary>
        /// The README's first-start step: the program's Secrets example copied beside it.
        /// </summary>
        public static void FirstStart(string folder)
        {
            string secrets = Path.Combine(Bin, folder, "appsettings.Secrets.json");
            string example = Path.Combine(Bin, folder, "appsettings.Secrets.Example.json");
            // An existing Secrets file is never overwritten. If the example is absent, nothing is
            // copied.
            if (!File.Exists(secrets) && File.Exists(example))
            {
                File.Copy(example, secrets);
            }
        }

        public static void WaitFor(string url)
        {
            // 120 tries with 250 ms sleeps allow about 30 seconds plus request time. A non-success
            // status just retries.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (_client.GetAsync(url + "/api/test").Result.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }

                Thread.Sleep(250);
            }

            throw new TimeoutException(url + " did not start");
        }

        /// <summary>
        /// The URL-encoded 'info' header of a user on a device.
        /// </summary>
        public static string Info(string userName, string device, string password = "geslo123")
        {
            return Uri.EscapeDataString(Serializer.ToJson(new DllInfo
            {
                UserName = userName,
                Password = password,
                DeviceIdentifier = device,
                PoslovnoLeto = "2026",
                SqlServer = @"localhost\RENVILIO"
            }));
        }

        public static (HttpStatusCode Status, string Body) Send(string method, string url, string json = null,
            params (string Name, string Value)[] headers)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            foreach (var (name, value) in headers)
            {
                // Headers are added without validation, so an escaped value such as Info's is
                // passed as given. Content headers like Content-Type are not accepted on request
                // headers and are skipped.
                request.Headers.TryAddWithoutValidation(name, value);
            }

            HttpResponseMessage response = _client.SendAsync(request).Result;
            // Both calls block on .Result, and any status, including errors, is returned rather
            // than thrown.
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        public static string DataFile(string name)
        {
            // Reads the named file from stubs/renvilio/data under the repository root, which is
            // Bin's parent directory.
            return File.ReadAllText(Path.Combine(Repo, "stubs", "renvilio", "data", name));
        }

        public void Dispose()
        {
            _running.ForEach(r => r.Dispose());
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one Services instance, created before their
    /// first test and disposed after their last.
    /// </summary>
    [CollectionDefinition("services")]
    public class ServicesCollection : ICollectionFixture<Services>
    {
    }
}
