/*
 * Serializes a scanned identity document into one pipe-delimited string. The seven fields are
 * written in a fixed order, and each one is followed by '|', so the result always ends with a
 * separator.
 */
using si.renvilio.next.api_dll.models;

namespace si.renvilio.next.api_dll.conversion
{
    public static class IdScanningConverter
    {
        public static string ElementToBiroLang(IdScanningElement element)
        {
            // A null field interpolates as empty and leaves two separators side by side. For
            // example, a missing Sex gives "A|B||...".
            var returnValue = string.Empty;

            returnValue += $"{element.FirstName}|";
            returnValue += $"{element.LastName}|";
            returnValue += $"{element.Sex}|";
            returnValue += $"{element.DocumentType}|";
            returnValue += $"{element.DocumentNumber}|";
            returnValue += $"{element.Country}|";
            returnValue += $"{element.DateOfBirth}|";

            return returnValue;
        }
    }
}
