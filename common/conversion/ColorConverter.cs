namespace si.renvilio.next.common.conversion
{
    public static class ColorConverter
    {
        /// <summary>
        /// Converts an OLE colour (decimal 0x00BBGGRR) to "#RRGGBB".
        /// </summary>
        public static string OleToHex(string value)
        {
            int color = TypeConverter.StringToInteger(value);
            return $"#{color & 0xFF:X2}{(color >> 8) & 0xFF:X2}{(color >> 16) & 0xFF:X2}";
        }
    }
}
