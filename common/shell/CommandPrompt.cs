using System.Diagnostics;

namespace si.renvilio.next.common.shell
{
    public static class CommandPrompt
    {
        /// <summary>
        /// Runs a command with 'cmd.exe /C' and does not wait for it.
        /// </summary>
        public static void ExecuteInBackground(string command)
        {
            Process.Start(new ProcessStartInfo("cmd.exe", "/C " + command)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
    }
}
