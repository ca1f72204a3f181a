/*
 * Fills a caller-supplied Invoice from a report-layout XML string whose Sections/Section elements
 * hold controls carrying Name and Text attributes. ParseXml runs four passes in a fixed order.
 * First, every control directly under any Section is matched by name to a header or footer field.
 * Next come tax rows and then payment rows from the GroupFooter section. Last, each child of a
 * Detail section becomes one article. The Invoice must already have its Seller, Buyer, Details,
 * Total, Greeting and the three lists created, because the parser only assigns into them and adds
 * to them.
 */
using HtmlAgilityPack;
using si.renvilio.next.api_dll.helpers;
using si.renvilio.next.api_dll.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.conversion
{
    public class InvoiceParser
    {
        public static void ParseXml(Invoice invoice, string value)
        {
            // Parse throws on malformed XML, and a root with no Sections child gives a
            // NullReferenceException on the next line.
            var document = XDocument.Parse(value);

            // This takes only direct children of each Section, of every section type. Row
            // containers under Detail therefore also reach ParseHeaderAndFooter, which ignores
            // them unless they carry a non-empty matching Text.
            var query = from element in document.Root.Element("Sections").Elements("Section").Elements()
                        select element;

            ParseHeaderAndFooter(invoice, query);

            // The query is lazy and is enumerated twice, once for taxes and once for payments.
            // Each enumeration re-scans the document.
            var groupFooterQuery = from element in document.Root.Element("Sections").Elements("Section")
                                   where element.Attribute("Type")?.Value == "GroupFooter"
                                   select element;

            var taxQuery = from element in groupFooterQuery.Elements()
                           where element.Name.LocalName == "SectionsTax"
                           select element;

            ParseTaxes(invoice, taxQuery);

            var cashQuery = from element in groupFooterQuery.Elements()
                            where element.Name.LocalName == "SectionsCash"
                            select element;

            ParsePaymentTypes(invoice, cashQuery);

            var detailQuery = from element in document.Root.Element("Sections").Elements("Section")
                              where element.Attribute("Type")?.Value == "Detail"
                              select element;

            ParseArticles(invoice, detailQuery);
        }

        private static void ParseHeaderAndFooter(Invoice invoice, IEnumerable<XElement> query)
        {
            foreach (var element in query)
            {
                var name = element.Attribute("Name")?.Value;
                var text = element.Attribute("Text")?.Value;
                var caption = element.Attribute("Caption")?.Value;

                // Controls with no Text are skipped, as are controls whose Text equals their own
                // Name, so such a control never overwrites a field.
                if (text != null && text != name)
                {
                    ParseValueFromControl(invoice, name, text, caption);
                }
            }
        }

        private static void ParseArticles(Invoice invoice, IEnumerable<XElement> detailQuery)
        {
            foreach (var element in detailQuery.Elements())
            {
                // Each row becomes a Name to Text map. A duplicate or missing Name makes
                // ToDictionary throw. Any absent key below throws KeyNotFoundException. int.Parse
                // accepts only whole numbers, so a quantity such as "1,5" throws.
                var data = element.Elements().ToDictionary(x => x.Attribute("Name")?.Value, x => x.Attribute("Text")?.Value);

                invoice.Articles.Add(new Article
                {
                    Amount = ExtractDecimal(data["txtZnesek"]),
                    Description = data["txtOpis"],
                    Discount = (double)ExtractDecimal(data["txtProcentPopusta"]),
                    DiscountValue = ExtractDecimal(data["txtZnesekPopusta"]),
                    Price = ExtractDecimal(data["txtCena"]),
                    Quantity = int.Parse(data["txtKolicina"]),
                    Unit = data["txtEnota"]
                });
            }
        }

        private static void ParsePaymentTypes(Invoice invoice, IEnumerable<XElement> cashSection)
        {
            var itemQuery = from element in cashSection.Elements()
                            where element.Name.LocalName == "Item"
                            select element;

            foreach (var element in itemQuery)
            {
                // Only children named Item inside SectionsCash are payment rows. Each row must
                // contain both txtNacinPlacila and txtZnesekPlacila.
                var data = element.Elements().ToDictionary(x => x.Attribute("Name")?.Value, x => x.Attribute("Text")?.Value);

                invoice.PaymentMethods.Add(new PaymentMethod
                {
                    Type = data["txtNacinPlacila"],
                    Amount = ExtractDecimal(data["txtZnesekPlacila"])
                });
            }
        }

        private static void ParseTaxes(Invoice invoice, IEnumerable<XElement> taxSection)
        {
            var itemQuery = from element in taxSection.Elements()
                            where element.Name.LocalName == "Item"
                            select element;

            foreach (var element in itemQuery)
            {
                // Every control in the item is converted to decimal, not just the three that are
                // read.
                var data = element.Elements().ToDictionary(x => x.Attribute("Name")?.Value, x => ExtractDecimal(x.Attribute("Text")?.Value));

                invoice.Taxes.Add(new Tax
                {
                    VAT = (double)data["txtProcentDDV"],
                    Value = data["txtZnesekBrezDavka"],
                    TaxAmount = data["txtZnesekDavka"]
                });
            }
        }

        /// <summary>
        /// Maps one control to its invoice field by name. Names not listed fall through and are
        /// ignored, and the caption takes no part in any case.
        /// </summary>
        private static void ParseValueFromControl(Invoice invoice, string name, string text, string caption)
        {
            switch (name)
            {
                case "txtNazivProdajalca":
                    invoice.Seller.Name = text;
                    break;
                case "txtUlicaProdajalca":
                    invoice.Seller.Address = text;
                    break;
                case "txtKrajProdajalca":
                    invoice.Seller.City = StringHelpers.Capitalize(text);
                    break;
                case "txtTelefonProdajalca":
                    // Keeps the text after the last ": ". For example, "Tel.: 123 456" gives "123
                    // 456".
                    invoice.Seller.PhoneNumber = text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim();
                    break;
                case "txtDDVProdajalca":
                    // Takes the last space-separated token. For example, "ID za DDV: SI12345678"
                    // gives "SI12345678", which sets Taxpayer to true and TaxNumber to "12345678".
                    // The check is case-sensitive.
                    var sellerVATNumber = text.Split(' ').Last();
                    invoice.Seller.Taxpayer = sellerVATNumber.Contains("SI");
                    invoice.Seller.TaxNumber = sellerVATNumber.Replace("SI", string.Empty).Replace("SISI", string.Empty);
                    break;
                case "txtNazivKupca":
                    invoice.Buyer.Name = text;
                    break;
                case "txtUlicaKupca":
                    invoice.Buyer.Address = text;
                    break;
                case "txtKrajKupca":
                    invoice.Buyer.City = StringHelpers.Capitalize(text);
                    break;
                case "txtDDVKupca":
                    invoice.Buyer.TaxNumber = text.Split(' ').Last().Replace("SI", string.Empty).Replace("SISI", string.Empty);
                    break;
                case "txtStevilka":
                    invoice.Details.InvoiceNumber = text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim();
                    break;
                case "txtDatumIzstavitve":
                    // Three formats are tried in turn: "d.M.yyyy H:mm:ss", then "dd.MM.yyyy
                    // HH:mm", then "d.M.yyyy HH:mm". If the third also throws, the exception
                    // escapes ParseXml.
                    try
                    {
                        invoice.Details.InvoiceDate = ExtractDateTime(text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim(), "d.M.yyyy H:mm:ss");
                    }
                    catch (Exception)
                    {
                        try
                        {
                            var dateText = text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim();
                            invoice.Details.InvoiceDate = ExtractDateTime(dateText, "dd.MM.yyyy HH:mm");
                        }
                        catch (Exception)
                        {
                            var dateText = text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim();
                            invoice.Details.InvoiceDate = ExtractDateTime(dateText, "d.M.yyyy HH:mm");
                        }
                    }
                    break;
                case "txtKrajIzstavitve":
                    invoice.Details.CityOfIssue = text.Split(new string[] { ": " }, StringSplitOptions.None).Last().Trim();
                    break;
                case "txtZnesekSkupaj":
                    invoice.Total.NetAmountWithoutVAT = ExtractDecimal(text);
                    break;
                case "txtDDV":
                    invoice.Total.VATAmount = ExtractDecimal(text);
                    break;
                case "txtZnesekZDDV":
                    invoice.Total.AmountWithVAT = ExtractDecimal(text);
                    break;
                case "txtKoncniTekst":
                    invoice.Notification = text;
                    break;
                case "lblProdajalec":
                    invoice.Salesman = text.Trim();
                    break;
                case "lblTxtSpodaj1":
                    // Greeting must already hold at least four slots. Otherwise these indexed
                    // writes throw.
                    invoice.Greeting[0] = text.Trim();
                    break;
                case "lblTxtSpodaj2":
                    invoice.Greeting[1] = text.Trim();
                    break;
                case "lblTxtSpodaj3":
                    invoice.Greeting[2] = text.Trim();
                    break;
                case "lblTxtSpodaj4":
                    invoice.Greeting[3] = text.Trim();
                    break;
                case "txtKopija":
                    // This splits on ':' without trimming, unlike the ": " cases above. "Kopija:
                    // 2" passes " 2" to the converter, and ZOI and EOR keep the leading space.
                    invoice.Copy = ExtractInteger(text.Split(':').Last());
                    break;
                case "txtZOI":
                    invoice.ZOI = text.Split(':').Last();
                    break;
                case "txtROI":
                    invoice.EOR = text.Split(':').Last();
                    break;
                default:
                    break;
            }
        }

        private static string ExtractText(HtmlNode node)
        {
            // Decodes HTML entities and turns non-breaking spaces into ordinary spaces before any
            // numeric conversion.
            return WebUtility.HtmlDecode(node.InnerText).Replace('\u00A0', ' ');
        }

        private static int ExtractInteger(HtmlNode node)
        {
            return TypeConverter.StringToInteger(ExtractText(node));
        }

        private static int ExtractInteger(string value)
        {
            return TypeConverter.StringToInteger(value);
        }

        private static double ExtractDouble(HtmlNode node)
        {
            return TypeConverter.StringToDouble(ExtractText(node), true);
        }

        private static double ExtractPercentage(HtmlNode node)
        {
            // Strips every '%', so "22 %" reaches the double conversion as "22 ".
            return TypeConverter.StringToDouble(ExtractText(node).Replace("%", ""), true);
        }

        private static decimal ExtractDecimal(HtmlNode node)
        {
            return TypeConverter.StringToDecimal(ExtractText(node), true);
        }

        private static decimal ExtractDecimal(string value)
        {
            return TypeConverter.StringToDecimal(value, true);
        }

        private static DateTime ExtractDateTime(string value, string format)
        {
            return TypeConverter.StringToDateTime(value, format);
        }
    }
}
