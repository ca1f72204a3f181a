/*
 * Converts pipe-delimited BiroLang text and invoice XML into the POS models returned by the API.
 * Element and pair lists are parsed line by line from text. Invoices and orders come from Invoice
 * and InvoiceParser reading the "xml" entry. Settlement reports are laid out by ObracunFormatter
 * at 32 characters and split into rows, and table data is passed on to DataConverter.
 */
using System.Collections.Generic;
using si.renvilio.next.api_dll.conversion.obracun;
using si.renvilio.next.api_dll.models;
using si.renvilio.next.common.conversion;
using System;
using System.Linq;
using si.renvilio.next.common.serialization;
using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.conversion
{
    public static class POSConverter
    {
        public static List<POSElement> ElementsFromBiroLang(string value)
        {
            char[] newLineChar = Environment.NewLine.ToCharArray();
            // Splitting on each character of Environment.NewLine with empty entries removed drops
            // blank lines, so i counts only non-empty lines.
            string[] lines = value.Split(newLineChar, StringSplitOptions.RemoveEmptyEntries);
            List<POSElement> elements = new List<POSElement>();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] parts = line.Split('|');
                // A line with fewer than six fields is treated as wrapped. The next line is
                // appended with no separator and skipped by advancing i.
                if (parts.Length < 6)
                {
                    line += lines[i + 1];
                    parts = line.Split('|');
                    ++i;
                }
                POSElement element = new POSElement
                {
                    Index = TypeConverter.StringToInteger(parts[0]),
                    Description = parts[1],
                    Tag = parts[2],
                    Status = parts[3],
                    BackgroundColor = parts[4],
                    ForegroundColor = parts[5]
                };
                elements.Add(element);
            }

            return elements;
        }
        
        public static List<POSPair> PairListFromBiroLang(string value)
        {
            char[] newLineChar = Environment.NewLine.ToCharArray();
            
            string[] lines = value.Split(newLineChar, StringSplitOptions.RemoveEmptyEntries);
            List<POSPair> elements = new List<POSPair>();
            foreach (string t in lines)
            {
                string[] parts = t.Split('|');
                // Lines labelled Moneta are left out of the pair list.
                if (parts[0] == "Moneta")
                {
                    continue;
                }
                POSPair element = new POSPair
                {
                    Label = parts[0]
                };
                element.SetId(parts[1]);

                elements.Add(element);
            }
            // Pairs are returned ordered by ascending Id, not in input order.
            elements.Sort((x, y) => x.Id.CompareTo(y.Id));

            return elements;
        }

        public static POSInvoice InvoiceFromObracun(string[] obracunLines) {
          // Blank and whitespace-only lines are removed first, so input made only of blanks
          // returns an empty invoice.
          obracunLines = obracunLines.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
          
          if (obracunLines.Count() == 0) {
            return new POSInvoice();
          }

          ObracunFormatter formatter = new ObracunFormatter(32);
          // Each line of the formatted report, split on \n, becomes one invoice row in the Normal
          // font.
          string[] formatted = formatter.CreateFormattedObracun(obracunLines).Split("\n");
          
          POSInvoice invoice = new POSInvoice();
          invoice.Data = formatted.Select(x => new POSInvoiceRow { Font = "Normal", Text = x}).ToList();			
          return invoice;
        }
		
    public static POSInvoice InvoiceFromBiroLang(Dictionary<string, string> values)
    {
      Invoice converter = new Invoice();
      // Both "xml" and "invoiceNo" must be present in values, or the dictionary indexer throws
      // KeyNotFoundException.
      InvoiceParser.ParseXml(converter, values["xml"]);
      POSInvoice invoice = new POSInvoice
      {
        InvoiceNo = values["invoiceNo"],
        Data = converter.AsList(false),
        QrCode = converter.QrCode
      };
      return invoice;
    }

    public static POSInvoice OrderFromBiroLang(Dictionary<string, string> values)
    {
      Invoice converter = new Invoice();
      InvoiceParser.ParseXml(converter, values["xml"]);
      // An order reuses the invoice parsing but fixes the number to "0", leaves the QR code empty
      // and passes true to AsList.
      return new POSInvoice
      {
        InvoiceNo = "0",
        Data = converter.AsList(true),
        QrCode = ""
      };
    }

    public static models.Data DataFromBiroLang(string value) {
      return DataConverter.FromBiroLang(value);
    }
  }
}
