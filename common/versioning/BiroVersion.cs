/*
 * Compares dotted version numbers part by part as integers.
 */
using System;
using System.Linq;

namespace si.renvilio.next.common.versioning
{
    /// <summary>
    /// A dotted version number such as "2024.3.12".
    /// </summary>
    public class BiroVersion
    {
        private readonly int[] _parts;

        public BiroVersion(string version)
        {
            _parts = Parse(version);
        }

        /// <summary>
        /// Missing parts count as 0, so "2024.3" equals "2024.3.0". The first part that differs
        /// decides the result, so 2024.10 beats 2024.9, and equal versions return true.
        /// </summary>
        public bool IsGreaterOrEquals(string version)
        {
            int[] other = Parse(version);
            for (int i = 0; i < Math.Max(_parts.Length, other.Length); i++)
            {
                int compared = _parts.ElementAtOrDefault(i).CompareTo(other.ElementAtOrDefault(i));
                if (compared != 0)
                {
                    return compared > 0;
                }
            }

            return true;
        }

        private static int[] Parse(string version)
        {
            // Surrounding whitespace and double quotes are removed first. A part that is not a
            // number makes int.Parse throw.
            return version.Trim().Trim('"').Split('.').Select(int.Parse).ToArray();
        }
    }
}
