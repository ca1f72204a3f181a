using System.Net;
using System.Text;
using si.renvilio.next.common.serialization;

namespace si.renvilio.next.common.conversion
{
    public static class HttpConverter
    {
        /// <summary>
        /// URL-decodes a header value (such as 'info') and deserializes its JSON.
        /// </summary>
        public static T DecodeAndDeserialize<T>(string value, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(value);
            return Serializer.FromJson<T>(encoding.GetString(WebUtility.UrlDecodeToBytes(bytes, 0, bytes.Length)));
        }
    }
}
