using CommandLine;

namespace si.renvilio.next.runner_local
{
    /// <summary>
    /// Command line options; each one, when given, is passed on to proxy_local.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// An empty value counts as not given: the registry value is used, and with neither the
        /// program exits.
        /// </summary>
        [Option("SqlServer", HelpText = "SQL server of Renvilio's database (else the registry value SQLServer).")]
        public string SqlServer { get; set; }

        /// <summary>
        /// Masked as *** in the logged arguments.
        /// </summary>
        [Option("SqlPassword", HelpText = "Password for the SQL server.")]
        public string SqlPassword { get; set; }

        [Option("Fiscalization", HelpText = "Fiscalization setting.")]
        public string Fiscalization { get; set; }

        [Option("FilePath", HelpText = "Renvilio's data folder (else the registry value Pot).")]
        public string FilePath { get; set; }
    }
}
