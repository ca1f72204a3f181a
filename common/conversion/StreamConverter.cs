/*
 * Encodes a string into a new in-memory stream using a numbered code page.
 */
using System.IO;
using System.Text;

namespace si.renvilio.next.common.conversion
{
    public static class StreamConverter
    {
        /// <summary>
        /// Registering the code-pages provider lets GetEncoding accept legacy code pages such as
        /// 1250.
        /// </summary>
        static StreamConverter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static MemoryStream StringToStream(string value, int codePage)
        {
            return new MemoryStream(Encoding.GetEncoding(codePage).GetBytes(value));
        }
    }
}
