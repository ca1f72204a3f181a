/*
 * Kills a process by its id. An unknown id makes GetProcessById throw ArgumentException.
 */
using System.Diagnostics;

namespace si.renvilio.next.common.processing
{
    public static class ProcessUtils
    {
        public static void KillbyPID(int pid)
        {
            Process.GetProcessById(pid).Kill();
        }
    }
}
