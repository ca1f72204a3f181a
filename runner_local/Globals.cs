using System.Collections.Generic;

namespace si.renvilio.next.runner_local
{
    public static class Globals
    {
        /// <summary>
        /// Text of resources/version.txt, or the read error and its stack trace when that fails;
        /// the tray window shows it.
        /// </summary>
        public static string version;

        /// <summary>
        /// Renvilio's version as jalsavia reports it (locked on while it is set).
        /// </summary>
        public static string renvilio_version = "NOT YET RETRIEVED";

        /// <summary>
        /// The services that runner_local starts: the folder and assembly name, and the key of their
        /// arguments and of the setting '&lt;Key&gt;Address:Port'. jalsavia comes first: proxy_local sets its mode.
        /// </summary>
        public static readonly List<(string Name, string Key)> _coreProjects = new List<(string Name, string Key)>
        {
            ("jalsavia", "JalsaVia"),
            ("api_dll", "ApiDll"),
            ("proxy_local", "ProxyLocal")
        };

        /// <summary>
        /// Folder of the services' builds, below the solution folder.
        /// </summary>
        public static string _deployPath = string.Empty;

        /// <summary>
        /// Key of _coreProjects to that service's command line arguments. FormatArguments adds
        /// every key once; StartServices reads them all.
        /// </summary>
        public static Dictionary<string, string> _arguments = new Dictionary<string, string>();
    }
}
