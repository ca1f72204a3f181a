/*
 * Runs Windows networking tools as child processes. The firewall and URL-reservation helpers build
 * netsh command lines and report success when netsh exits with 0. The port look-up parses netstat
 * output, and the address look-up uses .NET's interface list. Run is the shared launcher: it
 * captures standard output and waits for the process to exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace si.renvilio.next.common.networking
{
    /// <summary>
    /// Firewall, URL reservation and port look-ups through the Windows commands netsh and netstat.
    /// </summary>
    public static class NetworkingUtils
    {
        /// <summary>
        /// With the defaults, this adds an inbound TCP allow rule on all profiles. For example,
        /// rule "Api" and port 5000 run: advfirewall firewall add rule name="Api" dir=in
        /// action=allow protocol=TCP localport=5000 profile=any.
        /// </summary>
        public static bool OpenFirewallPort(string rule, int port, string dir = "in", string action = "allow",
            string protocol = "TCP", string profile = "any")
        {
            return Netsh($"advfirewall firewall add rule name=\"{rule}\" dir={dir} action={action} " +
                         $"protocol={protocol} localport={port} profile={profile}") == 0;
        }

        /// <summary>
        /// Reserves the URL prefix for the Everyone account, so a process without administrator
        /// rights can listen on it. The host "*" matches any host name.
        /// </summary>
        public static bool ReserveUrlForNonAdministratorUsersAndAccounts(int port, string scheme, string host = "*")
        {
            return Netsh($"http add urlacl url={scheme}://{host}:{port}/ user=Everyone") == 0;
        }

        public static bool AddAllowedProgram(string name, string path, bool outbound, string profile)
        {
            return Netsh($"advfirewall firewall add rule name=\"{name}\" dir={(outbound ? "out" : "in")} action=allow " +
                         $"program=\"{path}\" enable=yes profile={profile}") == 0;
        }

        /// <summary>
        /// Finds the process listening on a TCP port in the output of 'netstat -ano'; 0 when none.
        /// </summary>
        public static int FindProcessPIDByListeningTCPPort(int port)
        {
            string output = Run("netstat", "-ano", out _);
            foreach (string line in output.Split('\n'))
            {
                string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 5 && parts[0] == "TCP" && parts[3] == "LISTENING" && parts[1].EndsWith(":" + port))
                {
                    return int.Parse(parts[4]);
                }
            }

            return 0;
        }

        /// <summary>
        /// The first IPv4 address of an active network interface, else the loopback address.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            // Only interfaces that are up and are not loopback are considered, and only their IPv4
            // addresses. The order of the interfaces decides which address is chosen.
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return (address ?? System.Net.IPAddress.Loopback).ToString();
        }

        private static int Netsh(string arguments)
        {
            Run("netsh", arguments, out int exitCode);
            return exitCode;
        }

        private static string Run(string fileName, string arguments, out int exitCode)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            }))
            {
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
