/*
 * Starts the local runner by turning command-line options into per-project argument strings in
 * Globals._arguments, falling back to registry values, and then runs a tray form's message loop. A
 * background thread later asks the local service for its version and exits the process if that
 * version is below the required minimum. StartServices launches each core project as a dotnet
 * process with its argument string. StopServices kills whatever listens on each project's
 * configured port. Both depend on Globals._coreProjects and on FormatArguments having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Collections;
using System.Timers;
using System.IO;
using Microsoft.Win32;
using CommandLine;
using si.renvilio.next.common.shell;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.versioning;
using si.renvilio.next.common.build;
using si.renvilio.next.common.networking;
using si.renvilio.next.common.biro;
using si.renvilio.next.common.configuration;
using si.renvilio.next.common.processing;
using si.renvilio.next.common;

namespace si.renvilio.next.runner_local
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {

            // Parsing runs first so that Globals._arguments holds an entry for every core project
            // before any service starts; any parse failure goes to LogErrors, which ends the
            // process.
            Parser.Default.ParseArguments<Options>(args)
              .WithParsed<Options>(options => FormatArguments(options))
              .WithNotParsed(errors => LogErrors(errors));

            SaveRenvilioVersionToGlobals();

            try
            {
                // The path is relative to the current working directory; if reading fails, the
                // exception text is stored as the version so it can still be displayed.
                Globals.version = File.ReadAllText("resources/version.txt");
            } catch (Exception e)
            {
                Globals.version = e.Message + " " + e.StackTrace;
            }
            var rtcOff = BiroRegistry.Get("rtcoff");
            // A registry value of "-1" blocks startup with an error dialog, a ten-second wait and
            // exit code 1; a missing value lets startup continue.
            if (rtcOff != null && rtcOff == "-1")
            {
                MessageBox.Show("Prišlo je do napake pri zagonu programa. Kontaktirajte podporo. (Vrednost RTCOff je -1)", "Renvilio Next Desktop", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Thread.Sleep(10000);
                Environment.Exit(1);
            }

            // Blocks on the tray form's message loop until the form closes.
            Application.Run(new TrayForm());

        }

        private static void SaveRenvilioVersionToGlobals()
        {
            // Runs off the UI thread and waits 30 seconds first, giving the local services time to
            // start listening before the version request.
            new Thread(() =>
            {
                Thread.Sleep(30000);
                try
                {
                    var port = AppSettings.Get<string>("JalsaViaAddress:Port");
                    var address = "http://localhost:" + port;
                    var endpoint = "api/pool/get-version";
                    var result = Http.Request(address, endpoint, "Get", null, "", "application/json").GetAwaiter().GetResult();
                    lock (Globals.renvilio_version)
                    {
                        Globals.renvilio_version = result;
                    }
                    // If the reported version is older than
                    // CommonGlobals.MINIMUM_RENVILIO_VERSION, the user is told, the core services
                    // are stopped and the process exits with code 1.
                    var check = new BiroVersion(Globals.renvilio_version).IsGreaterOrEquals(CommonGlobals.MINIMUM_RENVILIO_VERSION);
                    if (!check)
                    {
                        MessageBox.Show("Verzija programa renvilio je prestara " + Globals.renvilio_version + ". Minimalna dovoljena verzija je " + CommonGlobals.MINIMUM_RENVILIO_VERSION, "Renvilio Next Desktop", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        StopServices();
                        Environment.Exit(1);
                    }

                }
                catch (Exception e)
                {
                    // Any failure, such as an unreachable port or an unparsable version, leaves an
                    // error text in place of the version, and the program keeps running.
                    Globals.renvilio_version = "VERSION NOT RETRIEVED " + e.Message + " " + e.StackTrace;
                }
            }).Start();
        }

        public static void AddAllowedPrograms()
        {
            // A false result from registering dotnet.exe as an allowed program is treated as
            // fatal.
            if (!NetworkingUtils.AddAllowedProgram(".NET Core Host", @"C:\Program Files\dotnet\dotnet.exe", false, "any"))
            {
                DisplayErrorAndExit();
            }
        }

        public static void StartServices()
        {
            var buildPath = Build.SolutionPath;
            foreach (var project in Globals._coreProjects)
            {
                var command = @"dotnet ""{0}"" {1}";
                // For a project named X this gives buildPath\deployPath\X\X.dll, and the command
                // becomes dotnet "<path>" followed by that project's argument string, which may be
                // empty.
                var path = Path.Combine(buildPath, Globals._deployPath, String.Format(@"{0}\{1}.dll", project.Name, project.Name));
                var arguments = Globals._arguments[project.Key];
                CommandPrompt.ExecuteInBackground(String.Format(command, path, arguments));
            }

            // The fixed five-second pause gives the launched processes time to start before the
            // tests run against them.
            Thread.Sleep(5000);

            Tests.RunTests();
        }

        public static void StopServices()
        {

            foreach (var project in Globals._coreProjects)
            {
                var key = "{0}Address:Port";

                // Each project's port comes from the setting "<Key>Address:Port"; a PID of 0 means
                // no listener was found, so nothing is killed.
                var pid = NetworkingUtils.FindProcessPIDByListeningTCPPort(AppSettings.Get<int>(string.Format(key, project.Key)));
                if (pid != 0)
                {
                    ProcessUtils.KillbyPID(pid);
                }
            }
        }

        public static void DisplayErrorAndExit(string errorMessage = "")
        {
            MessageBox.Show("Prišlo je do napake pri zagonu programa. Kontaktirajte podporo. " + errorMessage, "Renvilio Next Desktop", MessageBoxButtons.OK, MessageBoxIcon.Error);
            StopServices();
            // Exits with -1, while the other exit paths in this class use 1.
            Environment.Exit(-1);
        }

        private static void FormatArguments(Options options)
        {
            foreach (var project in Globals._coreProjects)
            {
                // Every project gets an empty string first so StartServices can index by key; a
                // second call would throw on the duplicate keys.
                Globals._arguments.Add(project.Key, string.Empty);
            }
            // A command-line value wins over the registry value, and if both are empty an error is
            // shown and the process exits.
            var registryOptions = new Options()
            {
                SqlServer = BiroRegistry.Get("SQLServer"),
                FilePath = BiroRegistry.Get("Pot")
            };

            if (!String.IsNullOrEmpty(options.SqlServer))
            {
                // Only the ProxyLocal entry receives arguments, so it must be a core project key.
                // The first argument has no leading space and later ones add one.
                Globals._arguments["ProxyLocal"] += "/SqlServer=" + options.SqlServer;
            }
            else if (!String.IsNullOrEmpty(registryOptions.SqlServer))
            {
                Globals._arguments["ProxyLocal"] += "/SqlServer=" + registryOptions.SqlServer;
            }
            else
            {
                Logger.Log("SQL Server", "Podatka ni v registru / ni podan kot argument ob zagonu programa.");
                DisplayErrorAndExit();
            }

            if (!String.IsNullOrEmpty(options.SqlPassword))
            {
                Globals._arguments["ProxyLocal"] += " /SqlPassword=" + options.SqlPassword;
            }

            if (!String.IsNullOrEmpty(options.Fiscalization))
            {
                Globals._arguments["ProxyLocal"] += " /Fiscalization=" + options.Fiscalization;
            }

            if (!String.IsNullOrEmpty(options.FilePath))
            {
                Globals._arguments["ProxyLocal"] += " /FilePath=" + options.FilePath;
            }
            else if (!String.IsNullOrEmpty(registryOptions.FilePath))
            {
                Globals._arguments["ProxyLocal"] += " /FilePath=" + registryOptions.FilePath;
            }
            else
            {
                Logger.Log("Pot do datotek", "Podatka ni v registru / ni podan kot argument ob zagonu programa.");
                DisplayErrorAndExit();
            }
            // The password is masked before logging: with password p4ss, "/SqlServer=a
            // /SqlPassword=p4ss" is logged as "/SqlServer=a /SqlPassword=***".
            var loggedArguments = Globals._arguments.ToDictionary(
                pair => pair.Key,
                pair => String.IsNullOrEmpty(options.SqlPassword) || pair.Value == null ? pair.Value : pair.Value.Replace(options.SqlPassword, "***"));
            Logger.Log("Arguments", Serializer.ToJson(loggedArguments));
        }

        static void LogErrors(IEnumerable<Error> errors)
        {
            foreach (var error in errors)
            {
                // Only token and named errors have details logged; other error kinds are skipped,
                // but every call still ends in DisplayErrorAndExit.
                switch (error.Tag)
                {
                    case ErrorType.BadFormatTokenError:
                    case ErrorType.UnknownOptionError:
                        Logger.Log("Exception", error.Tag + ": " + ((TokenError)error).Token);
                        break;
                    case ErrorType.MissingValueOptionError:
                    case ErrorType.RepeatedOptionError:
                        Logger.Log("Exception", error.Tag + ": " + ((NamedError)error).NameInfo.NameText);
                        break;
                }
            }
            DisplayErrorAndExit();
        }
    }
}
