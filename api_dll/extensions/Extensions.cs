/*
 * Adds a shorthand Add(text, font) to POSInvoiceRow lists that builds and appends a row. A null or
 * empty font leaves the row's Font at its default.
 */
using si.renvilio.next.api_dll.models;
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.extensions
{
    public static class Extensions
    {
        public static void Add(this List<POSInvoiceRow> rows, string text, string font = "")
        {
            var row = new POSInvoiceRow
            {
                Text = text
            };

            if (!string.IsNullOrEmpty(font))
            {
                row.Font = font;
            }

            rows.Add(row);
        }
    }
}
