/*
 * Builds and runs the HTTP host for this API. Before anything else it makes sure the secrets
 * settings file exists, and it stops the process if it had to create one. It then layers the JSON
 * settings files and environment variables into one configuration, builds the global Serilog
 * logger from that configuration, and binds the host to the configured scheme and port. The host
 * uses the same configuration, so Startup and the controllers read the same values.
 */
namespace si.renvilio.next.api_dll
{
    using System.IO;
    using common.build;
    using common.logging;
    using common.networking;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Serilog;
    using Serilog.Events;
    using Serilog.Sinks.SystemConsole.Themes;

    /// <summary>
    /// Contains the main method and the WebHostBuilder for the Executor API.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The Main method. Initializes and runs WebHostBuilder.
        /// </summary>
        /// <param name="args">Console arguments.</param>
        public static void Main(string[] args)
        {
            // Sets the console window title.
            System.Console.Title = "API DLL";
            // Run blocks until the host shuts down.
            BuildWebHost(args).Run();
        }

        /// <summary>
        /// Builds the web host object.
        /// </summary>
        /// <param name="args">Console arguments.</param>
        /// <returns>Web host object.</returns>
        // ReSharper disable once MemberCanBePrivate.Global
        public static IWebHost BuildWebHost(string[] args)
        {
            // This folder is the base for the secrets files, every appsettings file and
            // serilog.txt.
            string projectPath = Build.ProjectPath;

            // create secrets configuration file
            string secretsPath = Path.Combine(projectPath, "appsettings.Secrets.json");
            string secretsExamplePath = Path.Combine(projectPath, "appsettings.Secrets.Example.json");

            // The secrets file is loaded below as a required source, so the host cannot start
            // without it.
            if (!File.Exists(secretsPath))
            {
                // The example file is copied as the starting point, and the user is told to check
                // its values before running again.
                File.Copy(secretsExamplePath, secretsPath);
                Logger.Log("Exception", "File 'appsettings.Secrets.Example.json' copied to " +
                                        "'appsettings.Secrets.json'. Verify settings and rerun. Press any key to exit.",
                    true, true, "log.txt");
                // Waits for a line of input so the message stays visible before the process ends
                // with exit code -1.
                System.Console.ReadLine();
                System.Environment.Exit(-1);
            }

            // first get ASPNETCORE_ENVIRONMENT value
            IConfigurationRoot configuration = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .Build();

            // This first pass reads only environment variables, to learn which
            // environment-specific JSON file to load. If the variable is unset, the file name
            // becomes "appsettings..json", and that file is skipped because it is optional.
            string aspNetCoreEnvironment = configuration["ASPNETCORE_ENVIRONMENT"];

            // now build actual configuration
            configuration = new ConfigurationBuilder()
                .SetBasePath(projectPath)
                .AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{aspNetCoreEnvironment}.json", true, true)
                .AddJsonFile("appsettings.Secrets.json", false, true)
                .AddEnvironmentVariables()
                .Build();

            // Later sources override earlier ones: appsettings.json, then the environment file,
            // then secrets, then environment variables. Log.Logger must be assigned before the
            // host is built, because AddSerilog below writes through it. The file sink is capped
            // at 1024 * 1024 * 1024 bytes, which is 1 GiB.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(GetLogLevel(configuration["Logging:LogLevel:Default"]))
                .MinimumLevel.Override("System", GetLogLevel(configuration["Logging:LogLevel:System"]))
                .MinimumLevel.Override("Microsoft", GetLogLevel(configuration["Logging:LogLevel:Microsoft"]))
                .Enrich.FromLogContext()
                .WriteTo.File(Path.Combine(Build.ProjectPath, "serilog.txt"),
                    LogEventLevel.Verbose,
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024)
                .WriteTo.Console(LogEventLevel.Verbose, outputTemplate:
                    "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level}] {SourceContext}{NewLine}" +
                    "{Message:lj}{NewLine}{Exception}{NewLine}",
                    theme: AnsiConsoleTheme.Literate)
                .CreateLogger();

            return WebHost.CreateDefaultBuilder(args)
                .UseUrls($"{configuration["Address:Scheme"]}://0.0.0.0:{configuration["Address:Port"]}")
                .UseStartup<Startup>()
                .UseConfiguration(configuration)
                .ConfigureLogging(builder =>
                {
                    // Removes the default providers, so framework log output goes only through
                    // Serilog.
                    builder.ClearProviders();
                    builder.AddSerilog();
                })
                .Build();
        }

        /// <summary>
        /// Gets the log level from string in configuration file.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <returns>LogEventLevel enum.</returns>
        private static LogEventLevel GetLogLevel(string level)
        {
            // Parsing is case-sensitive. Each of the three Logging:LogLevel keys must hold a
            // LogEventLevel name such as "Information", otherwise Enum.Parse throws and the host
            // is not built.
            return (LogEventLevel)System.Enum.Parse(typeof(LogEventLevel), level);
        }
    }
}
