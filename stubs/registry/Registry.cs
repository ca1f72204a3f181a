// STAND-IN for the Windows registry (Microsoft.Win32.Registry throws PlatformNotSupportedException off Windows).
// Compiled into the common library only when not building on Windows. It holds just the member that
// BiroRegistry calls, and reads "name=value" lines from stubs/registry.txt, or from the file that the
// environment variable RENVILIO_REGISTRY names. The key name is ignored: the file is Renvilio's key.
using System;
using System.IO;
using si.renvilio.next.common.build;

namespace Microsoft.Win32
{
    internal static class Registry
    {
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            string path = Environment.GetEnvironmentVariable("RENVILIO_REGISTRY")
                          ?? Path.Combine(Build.SolutionPath, "..", "stubs", "registry.txt");
            if (!File.Exists(path))
            {
                return defaultValue;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), valueName, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(separator + 1).Trim();
                }
            }

            return defaultValue;
        }
    }
}
