/*
 * One receipt line: its text, empty by default, and a font name that defaults to Normal.
 */
namespace si.renvilio.next.api_dll.models
{
    public class POSInvoiceRow
    {
        #region Publics

        public string Text { get; set; } = string.Empty;
        public string Font { get; set; } = "Normal";

        #endregion
    }
}
