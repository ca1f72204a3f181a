/*
 * Carries an invoice number, its receipt lines and its QR code text.
 */
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.models
{
  public class POSInvoice
  {
    public string InvoiceNo { get; set; }
    public List<POSInvoiceRow> Data { get; set; }
    public string QrCode { get; set; }
  }
}
