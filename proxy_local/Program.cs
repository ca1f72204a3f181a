/*
 * Builds and runs the local proxy web host. BuildWebHost first makes sure a secrets file exists,
 * and if it does not, copies the example and stops the process. It then layers JSON files,
 * environment variables and command-line arguments into one configuration. That configuration sets
 * up the Serilog logger and the listening URL, and it is passed to the host so Startup and the
 * controllers read the same values.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using si.renvilio.next.common.build;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.networking;

namespace si.renvilio.next.proxy_local
{
    public class Program
    {
        public static void Main(string[] args)
        {
            System.Console.Title = "Proxy Local";
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args)
        {
            string projectPath = Build.ProjectPath;

            //copy the example secrets to the real one if real one doesn't exists yet.
            string secretsPath = System.IO.Path.Combine(projectPath, "appsettings.Secrets.json");
            string secretExamplesPath = System.IO.Path.Combine(projectPath, "appsettings.Secrets.Example.json");
            // On a first run the secrets file is missing: the example is copied, the user is asked
            // to check it, and the process exits with -1 once a line is read, so no host is built
            // on that run.
            if (!System.IO.File.Exists(secretsPath))
            {
                System.IO.File.Copy(secretExamplesPath, secretsPath);

                Logger.Log("Exception", "File 'appsettings.Secrets.Example.json' copied to 'appsettings.Secrets.json'. Verify" +
                                                " settings and rerun. Press any key to exit.", true, true);
                System.Console.ReadLine();
                Environment.Exit(-1);
            }

            //pick environment and load configuration
            var appenv = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .Build();
            // Only environment variables are read here, to pick the environment-specific JSON
            // file; without ASPNETCORE_ENVIRONMENT, appsettings.Production.json is tried.
            string env = appenv["ASPNETCORE_ENVIRONMENT"] ?? "Production";
            // Later sources override earlier ones: with Address:Port 5000 in appsettings.json and
            // --Address:Port=6000 on the command line, the value read is 6000. The base and
            // secrets files must exist; the environment file may be absent.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(projectPath)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile("appsettings." + env + ".json", optional: true, reloadOnChange: true)
                .AddJsonFile("appsettings.Secrets.json", optional: false, reloadOnChange: true)
                .AddEnvironmentVariables()
                .AddCommandLine(args)
                .Build();

            //Configure serilog logger
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(GetLogLevel(configuration["Logging:LogLevel:Default"]))
                .MinimumLevel.Override("System", GetLogLevel(configuration["Logging:LogLevel:System"]))
                .MinimumLevel.Override("Microsoft", GetLogLevel(configuration["Logging:LogLevel:Microsoft"]))
                .Enrich.FromLogContext()
                .WriteTo.File(
                    System.IO.Path.Combine(Build.ProjectPath, "serilog.txt"),
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} " +
                                    "[{Level:u3}]" +
                                    " {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1_073_741_824, // 1 GB
                    retainedFileCountLimit: 31)
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level}] {SourceContext}{NewLine}" +
                                    "{Message:lj}{NewLine}{Exception}{NewLine}",
                    theme: AnsiConsoleTheme.Literate)
                .CreateLogger();

            return WebHost.CreateDefaultBuilder(args)
                .UseUrls($"{configuration["Address:Scheme"]}://0.0.0.0:{configuration["Address:Port"]}")
                .UseStartup<Startup>()
                .UseConfiguration(configuration)
                .ConfigureLogging((builder) =>
                {
                    // Clearing the default providers before adding Serilog routes framework and
                    // controller ILogger output only through the logger built above.
                    builder.ClearProviders();
                    builder.AddSerilog();
                })
                .Build();
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here: "Warning" yields LogEventLevel.Warning, while a
        /// missing setting (null) or an unknown name such as "Warn" throws while the logger is
        /// being configured.
        /// </summary>
        private static LogEventLevel GetLogLevel(string level) => (LogEventLevel) Enum.Parse(typeof(LogEventLevel), level);
    }
}
