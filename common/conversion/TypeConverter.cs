/*
 * Parses and formats numbers, dates and text encodings. Integers and dates use the invariant
 * culture. Decimal and double conversions use either the invariant format or a comma-decimal,
 * dot-grouped format, as chosen by NumberFormat.
 */
using System;
using System.Globalization;
using System.Text;

namespace si.renvilio.next.common.conversion
{
    /// <summary>
    /// Conversions between strings and values; a slovene flag selects the Slovene number format ("1.234,50").
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Only the two separators differ from the invariant format; every other setting keeps the
        /// NumberFormatInfo defaults.
        /// </summary>
        private static readonly NumberFormatInfo _slovene = new NumberFormatInfo
        {
            NumberDecimalSeparator = ",",
            NumberGroupSeparator = "."
        };

        /// <summary>
        /// The provider is registered here as well, so that ReencodeString can find code-page
        /// encodings that .NET Core does not include by default.
        /// </summary>
        static TypeConverter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static int StringToInteger(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string IntegerToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string DecimalToString(decimal value, string format, bool slovene)
        {
            return value.ToString(format, NumberFormat(slovene));
        }

        public static string DoubleToString(double value, string format, bool slovene)
        {
            return value.ToString(format, NumberFormat(slovene));
        }

        /// <summary>
        /// NumberStyles.Number accepts group separators and a leading sign. With slovene,
        /// "1.234,50" gives 1234.50; without it, "1,234.50" gives the same value.
        /// </summary>
        public static decimal StringToDecimal(string value, bool slovene)
        {
            return decimal.Parse(value, NumberStyles.Number, NumberFormat(slovene));
        }

        public static double StringToDouble(string value, bool slovene)
        {
            return double.Parse(value, NumberStyles.Number, NumberFormat(slovene));
        }

        /// <summary>
        /// ParseExact requires the text to match the format exactly and throws FormatException
        /// otherwise.
        /// </summary>
        public static DateTime StringToDateTime(string value, string format)
        {
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        }

        public static string ReformatDateTime(string value, string fromFormat, string toFormat)
        {
            return StringToDateTime(value, fromFormat).ToString(toFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Encodes the text with the source encoding, converts those bytes to the target encoding,
        /// and decodes them with the target, so the result holds only what the target encoding can
        /// represent.
        /// </summary>
        public static string ReencodeString(string value, string from, string to)
        {
            Encoding fromEncoding = Encoding.GetEncoding(from);
            Encoding toEncoding = Encoding.GetEncoding(to);
            return toEncoding.GetString(Encoding.Convert(fromEncoding, toEncoding, fromEncoding.GetBytes(value)));
        }

        private static NumberFormatInfo NumberFormat(bool slovene)
        {
            return slovene ? _slovene : NumberFormatInfo.InvariantInfo;
        }
    }
}
