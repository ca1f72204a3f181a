using Microsoft.Win32;

namespace si.renvilio.next.common.biro
{
    /// <summary>
    /// Reads Renvilio's values from the Windows registry.
    /// </summary>
    public static class BiroRegistry
    {
        private const string KEY = @"HKEY_CURRENT_USER\Software\Renvilio";

        /// <returns>The value under Renvilio's key, or null.</returns>
        public static string Get(string name)
        {
            return Registry.GetValue(KEY, name, null)?.ToString();
        }
    }
}
