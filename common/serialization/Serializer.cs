/*
 * Wraps Json.NET with its default settings, so every caller gets the same JSON form.
 */
using Newtonsoft.Json;

namespace si.renvilio.next.common.serialization
{
    /// <summary>
    /// JSON conversions (Json.NET).
    /// </summary>
    public static class Serializer
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T FromJson<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Returns a Json.NET JObject or JArray behind dynamic, for data that has no fixed type.
        /// </summary>
        public static dynamic FromJsonAnonymous(string value)
        {
            return JsonConvert.DeserializeObject<dynamic>(value);
        }
    }
}
