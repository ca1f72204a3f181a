/*
 * Reads one setting from appsettings.json in the program folder, reading the file again on every
 * call.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using si.renvilio.next.common.build;

namespace si.renvilio.next.common.configuration
{
    /// <summary>
    /// Reads a value ("Section:Key") from the program's appsettings.json.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Colons become JSON path dots, so "Db:Host" selects settings.Db.Host. A missing key gives
        /// default(T).
        /// </summary>
        public static T Get<T>(string key)
        {
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(Build.ProjectPath, "appsettings.json")));
            JToken value = settings.SelectToken(key.Replace(':', '.'));
            return value == null ? default(T) : value.ToObject<T>();
        }
    }
}
