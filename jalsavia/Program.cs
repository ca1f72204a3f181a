/*
 * Starts the web host after making sure a secrets settings file exists. Configuration is built
 * from JSON files and environment variables, and all logging is routed through Serilog to a file
 * and the console. The KRNEKI flag is copied into PoolController before the host starts, so the
 * spawner choice sees it from the first request.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using si.renvilio.next.common.conversion;
using si.renvilio.next.common.build;
using jalsavia.Controllers;

namespace jalsavia
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            string projectPath = Build.ProjectPath;
            #region Verify secrets

            var secretsPath = Path.Combine(projectPath, "appsettings.Secrets.json");
            var exampleSecretsPath = Path.Combine(projectPath, "appsettings.Secrets.Example.json");
            // When the secrets file is missing, the example is copied in its place and the process
            // waits for Enter, then exits with -1, so the settings can be checked before the next
            // start.
            if (!File.Exists(secretsPath))
            {
                File.Copy(exampleSecretsPath, secretsPath);
                si.renvilio.next.common.logging.Logger.Log("Exception", "File 'appsettings.Secrets.Example.json' copied to 'appsettings.Secrets.json'. Verify settings and rerun. Press any key to exit.", true, true, "log.txt");
                Console.ReadLine();
                Environment.Exit(-1);
            }
            #endregion

            #region Configuration setup
            // A first pass over environment variables only, to learn ASPNETCORE_ENVIRONMENT and
            // thus which appsettings.{environment}.json to load.
            var environmentConfiguration = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .Build();
            var environment = environmentConfiguration["ASPNETCORE_ENVIRONMENT"];

            // Later sources override earlier ones: a key set both in appsettings.json and in an
            // environment variable takes the environment value. The base and secrets files are
            // required; the environment file is optional.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(projectPath)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: true)
                .AddJsonFile("appsettings.Secrets.json", optional: false, reloadOnChange: true)
                .AddEnvironmentVariables()
                .Build();
            PoolController.KRNEKI = configuration.GetValue<bool>("KRNEKI");
            #endregion

            #region Logger setup

            string logFile = Path.Combine(Build.ProjectPath, "serilog.txt");

            // The three minimum levels come from the Logging:LogLevel settings, and each must be a
            // valid level name because GetLogLevel parses it.
            Log.Logger = new LoggerConfiguration()
               .MinimumLevel.Is(GetLogLevel(configuration["Logging:LogLevel:Default"]))
               .MinimumLevel.Override("System", GetLogLevel(configuration["Logging:LogLevel:System"]))
               .MinimumLevel.Override("Microsoft", GetLogLevel(configuration["Logging:LogLevel:Microsoft"]))
               .Enrich.FromLogContext()
               .WriteTo.File(logFile, 
                 outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
               .WriteTo.Console(
                 outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level}] {SourceContext}{NewLine}{Message:lj}{NewLine}{Exception}{NewLine}",
                 theme: AnsiConsoleTheme.Literate)
               .CreateLogger();

            void ConfigureLogging(ILoggingBuilder builder)
            {
                // Default providers are removed so that ASP.NET Core log output goes only to
                // Serilog.
                builder.ClearProviders();
                builder.AddSerilog();
            }
            #endregion

            return WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>().UseConfiguration(configuration)
                .ConfigureLogging(ConfigureLogging);
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive, so "Information" works but "information" throws, and
        /// a missing key (null) throws ArgumentNullException.
        /// </summary>
        private static Serilog.Events.LogEventLevel GetLogLevel(string level)
        {
            return (Serilog.Events.LogEventLevel)Enum.Parse(typeof(Serilog.Events.LogEventLevel), level);
        }
    }
}
