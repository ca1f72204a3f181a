/*
 * Capitalize upper-cases only the first character and throws on an empty string. NormalizeToken
 * keeps the last 20 characters behind "...", so a 25-character token shows as "..." plus its final
 * 20.
 */
namespace si.renvilio.next.api_dll.helpers
{
    public static class StringHelpers
    {
        public static string Capitalize(string value)
        {
            return $"{value.ToUpper()[0]}{value.Substring(1)}";
        }

        public static string NormalizeToken(this string token, int length = 20)
        {
            if (token.Length > length)
            {
                return $"...{token.Substring(token.Length - length)}";
            }

            return token;
        }
    }
}
