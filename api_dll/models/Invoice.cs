/*
 * Builds a fixed-width 32-character receipt from seller, buyer, article, total, tax and payment
 * data, and computes a numeric QR code string. Format produces the receipt as a list of
 * POSInvoiceRow lines in a fixed order of blocks. AsList returns that list, optionally in the
 * narocilo variant, which drops the payment block and the ZOI and EOR lines. ToString joins the
 * lines with newlines. The QR string is built once from ZOI, the seller tax number and the invoice
 * date plus a control digit, then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using si.renvilio.next.common.conversion;
using si.renvilio.next.api_dll.extensions;

namespace si.renvilio.next.api_dll.models
{
    public class Invoice
    {
        #region Fields
        /// <summary>
        /// Width of every padded or centered line; the alignment arithmetic throughout Format
        /// assumes it.
        /// </summary>
        private const int ROW_LENGTH = 32;

        /// <summary>
        /// Cache behind QrCode, where empty means not yet built; changes to ZOI, the tax number or
        /// the date after the first read are not reflected.
        /// </summary>
        private string qrCode = string.Empty;
        #endregion

        #region Properties
        public Seller Seller { get; set; } = new Seller();
        public Buyer Buyer { get; set; } = new Buyer();
        public Details Details { get; set; } = new Details();
        public List<Article> Articles { get; set; } = new List<Article>();
        public Total Total { get; set; } = new Total();
        public List<Tax> Taxes { get; set; } = new List<Tax>();
        public List<PaymentMethod> PaymentMethods { get; set; } = new List<PaymentMethod>();
        public string Notification { get; set; } = string.Empty;
        public string Salesman { get; set; } = string.Empty;
        public string[] Greeting { get; set; } = new string[4];
        public int Copy { get; set; }
        public string ZOI { get; set; } = string.Empty;
        public string EOR { get; set; } = string.Empty;
        public string QrCode
        {
            get
            {
                // The string is built only on the first read; later reads return the cached value.
                if (string.IsNullOrEmpty(qrCode))
                {
                    // BigInteger conversion, ZOI is already reversed
                    BigInteger i = BigInteger.Parse(string.Format("0{0}", ZOI), System.Globalization.NumberStyles.HexNumber);
                    // The leading "0" keeps the hex parse non-negative, since a set top bit would
                    // otherwise be read as a sign; D39 left-pads the decimal form with zeros to 39
                    // digits.
                    qrCode += i.ToString("D39");

                    // Merge letter K with tax number
                    qrCode += Seller.TaxNumber;

                    // Merge letter N with date and time
                    qrCode += Details.InvoiceDate.ToString("yyMMddHHmmss");

                    // Calculate QR control number
                    int sum = 0;
                    // qrCode is already non-empty here, so reading QrCode returns the partial
                    // string (ZOI digits, tax number, date) rather than building it again.
                    foreach (char c in QrCode.ToCharArray())
                    {
                        // Every character must be a digit, so the seller tax number has to be
                        // numeric; any other character makes Byte.Parse throw.
                        sum += Byte.Parse(c.ToString());
                    }
                    // The control digit is the digit sum modulo 10, so a sum of 123 appends 3.
                    qrCode += sum % 10;

                }

                return qrCode;
            }
        }
        #endregion

        #region Publics
        public List<POSInvoiceRow> AsList(bool narocilo = false)
        {
            return Format(narocilo);
        }
        public override string ToString()
        {
            // Uses the default variant (narocilo false) and joins only the Text of each row.
            return string.Join(Environment.NewLine, Format().Select(x => x.Text));
        }
        #endregion

        #region Privates
        /// <summary>
        /// Adds lines in a fixed order: seller, invoice number, date and city, optional buyer,
        /// articles, totals, optional taxes, payment methods, notification, salesman, greetings,
        /// copy and IDs. Plain strings go into this POSInvoiceRow list through Add extension
        /// methods from the imported extensions namespace.
        /// </summary>
        private List<POSInvoiceRow> Format(bool narocilo = false)
        {
            List<POSInvoiceRow> list = new List<POSInvoiceRow>();
            int length = 0;

            // Format seller block
            list.Add(AlignCenter(Seller.Name, ROW_LENGTH));
            list.Add(AlignCenter(Seller.Address, ROW_LENGTH));
            list.Add(AlignCenter(Seller.City, ROW_LENGTH));

            // Format seller phone number if it exists
            if (!string.IsNullOrEmpty(Seller.PhoneNumber))
            {
                list.Add(AlignCenter(string.Format("Tel. št.: {0}", Seller.PhoneNumber), ROW_LENGTH));
            }

            // Format seller tax payer number
            list.Add(AlignCenter(Seller.Taxpayer ? string.Format("Ident.št. za DDV: SI{0}", Seller.TaxNumber) : string.Format("Davčna št.: {0}", Seller.TaxNumber), ROW_LENGTH));
            list.Add(string.Empty);

            // Format invoice number
            if (!narocilo)
            {
                list.Add(AlignCenter(string.Format("Račun: {0}", Details.InvoiceNumber), ROW_LENGTH));
            }
            else
            {
                // In the narocilo variant the invoice number is shown bare, without the "Račun:"
                // prefix.
                list.Add(AlignCenter(Details.InvoiceNumber, ROW_LENGTH));
            }
            // Format invoice date
            list.Add(AlignCenter(string.Format("Datum: {0}", Details.InvoiceDate.ToString("d.M.yyyy H:mm:ss")), ROW_LENGTH));

            // Format invoice city of issue
            list.Add(AlignCenter(string.Format("Kraj izdaje: {0}", Details.CityOfIssue), ROW_LENGTH));

            // Format buyer block
            bool printTaxes = true;
            // Without a buyer name the buyer block is skipped and printTaxes is cleared, which
            // later hides the net/VAT breakdown.
            if (!string.IsNullOrEmpty(Buyer.Name))
            {
                list.Add(Repeat('_', ROW_LENGTH));
                list.Add(AlignCenter(Buyer.Name, ROW_LENGTH));
                list.Add(AlignCenter(Buyer.Address, ROW_LENGTH));
                list.Add(AlignCenter(Buyer.City, ROW_LENGTH));
                // Always print taxnumber (if found) even if buyer is not tax payer (bez žiga, račun za potrebe tvrtke)
                list.Add(AlignCenter(string.Format("Ident.št. za DDV: SI{0}", Buyer.TaxNumber), ROW_LENGTH));
            }
            else
            {
                printTaxes = false;
            }

            // Format articles block
            list.Add(Repeat('_', ROW_LENGTH));
            list.Add("Količina                 Artikel");
            list.Add("Cena      Pop.-Vred.      Znesek");
            list.Add(Repeat('-', ROW_LENGTH));
            foreach (Article a in Articles)
            {
                // Format article alignments
                string quantity = TypeConverter.IntegerToString(a.Quantity);
                // Example: quantity "2" and unit "kg" give length 4, so " Apple" is right-aligned
                // in the remaining 28 characters.
                length = quantity.Length + 1 + a.Unit.Length;
                list.Add(string.Format("{0} {1}{2}", quantity, a.Unit, AlignRight(string.Format(" {0}", a.Description), ROW_LENGTH - length)));

                // Format item price alignments
                string price = TypeConverter.DecimalToString(a.Price, "###,###,##0.00", true);
                string discount = string.Format("{0}%", TypeConverter.DoubleToString(a.Discount, "###,###,##0.00", true));
                string rebate = "0.00%";
                string amount = TypeConverter.DecimalToString(a.Amount, "###,###,##0.00", true);
                length = price.Length;
                // With no discount the line is just the price on the left and the amount on the
                // right.
                if (a.Discount == 0.0)
                {
                    list.Add(string.Format("{0}{1}", price, AlignRight(amount, ROW_LENGTH - length)));
                }
                else
                {
                    length += amount.Length;
                    int length2 = discount.Length + 1 + rebate.Length;
                    // Example: price "10.00", amount "9.00", discount "10.00%" and the fixed
                    // "0.00%" take 9 + 12 characters, so leftPadding is 11. That splits into 6
                    // spaces before the discount and 5 before the amount, for exactly 32
                    // characters. Math.Max keeps Repeat from getting a negative length when the
                    // parts are too long.
                    int leftPadding = Math.Max(0, ROW_LENGTH - length - length2);
                    int middlePadding1 = (int)Math.Floor((double)leftPadding / 2);
                    int middlePadding2 = (int)Math.Ceiling((double)leftPadding / 2);
                    list.Add(string.Format("{0}{1}{2} {3}{4}{5}", price, Repeat(' ', middlePadding2), discount, rebate, Repeat(' ', middlePadding1), amount));
                }
            }
            list.Add(Repeat('_', ROW_LENGTH));

            // Mark is taxpayer unless told otherwise
            if (Seller.Taxpayer & printTaxes)
            {
                // Format total price without VAT
                string text = "Neto brez DDV";
                // The net, VAT and gross breakdown appears only for a taxpayer seller and a named
                // buyer; otherwise only the gross total is printed under SKUPAJ EUR.
                list.Add(string.Format("{0}{1}", text, AlignRight(TypeConverter.DecimalToString(Total.NetAmountWithoutVAT, "###,###,##0.00", true), ROW_LENGTH - text.Length)));

                // Format VAT Amount
                text = "Znesek DDV";
                list.Add(string.Format("{0}{1}", text, AlignRight(TypeConverter.DecimalToString(Total.VATAmount, "###,###,##0.00", true), ROW_LENGTH - text.Length)));

                // Format total price with VAT
                text = "Znesek z DDV";
                // The grand total line in both branches passes "Large" as an extra Add argument,
                // unlike the other lines.
                list.Add(string.Format("{0}{1}", text, AlignRight(TypeConverter.DecimalToString(Total.AmountWithVAT, "###,###,##0.00", true), ROW_LENGTH - text.Length)), "Large");
            }
            else
            {
                // Format total price
                string text = "SKUPAJ EUR";
                list.Add(string.Format("{0}{1}", text, AlignRight(TypeConverter.DecimalToString(Total.AmountWithVAT, "###,###,##0.00", true), ROW_LENGTH - text.Length)), "Large");
            }

            // The tax table is printed whenever Taxes has entries, regardless of the printTaxes
            // decision above.
            if (Taxes.Count > 0)
            {
                // Format taxes block
                list.Add(string.Empty);
                list.Add("% DDV      Vrednost        Davek");
                list.Add(Repeat('-', ROW_LENGTH));
                foreach (Tax t in Taxes)
                {
                    string vat = TypeConverter.DoubleToString(t.VAT, "###,###,##0.##", true);
                    string value = TypeConverter.DecimalToString(t.Value, "###,###,##0.00", true);
                    string amount = TypeConverter.DecimalToString(t.TaxAmount, "###,###,##0.00", true);
                    // Rate and base share a 19-character field and the tax amount fills the last
                    // 13, so "22" and "100.00" get 11 spaces between them. If rate and base
                    // together exceed 19 characters, the negative length makes Repeat throw.
                    list.Add(string.Format("{0}{1}{2}{3}", vat, Repeat(' ', 19 - vat.Length - value.Length), value, AlignRight(amount, 13)));
                }
            }
            list.Add(string.Empty);

            // In the narocilo variant the payment methods block is left out.
            if (!narocilo)
            {
                // Format payment methods block
                list.Add("Način plačila     Znesek plačila");
                // Format payment methods block
                list.Add(Repeat('-', ROW_LENGTH));
                foreach (PaymentMethod pm in PaymentMethods)
                {
                    // Each method's type sits on the left and its amount fills the rest of the 32
                    // columns.
                    list.Add(string.Format("{0}{1}", pm.Type, AlignRight(TypeConverter.DecimalToString(pm.Amount, "###,###,##0.00", true), ROW_LENGTH - pm.Type.Length)));
                }
                list.Add(string.Empty);
            }

            // Format notification message
            if (!string.IsNullOrEmpty(Notification))
            {
                list.Add(Notification);
            }

            // Format salesman message
            list.Add(Salesman);
            list.Add(string.Empty);

            // Format greeting block
            foreach (string g in Greeting)
            {
                // Greeting has four slots by default; null or empty slots produce no line.
                if (!string.IsNullOrEmpty(g))
                {
                    list.Add(AlignCenter(g, ROW_LENGTH));
                }
            }
            list.Add(string.Empty);

            // Format copy number
            if (Copy > 0)
            {
                // The copy line appears only for positive copy numbers; zero is the default.
                list.Add(string.Format("KOPIJA: {0}", Copy));
            }

            // ZOI and EOR lines are printed only when not narocilo; the QrCode value itself is
            // never part of this list.
            if (!narocilo)
            {
                // Format ID
                list.Add(string.Format("ZOI: {0}", ZOI));
            }

            if (!narocilo)
            {
                //Format EOR
                list.Add(string.Format("EOR: {0}", EOR));
            }

            return list;
        }

        // Text alignments
        private string AlignLeft(string value, int length = ROW_LENGTH)
        {
            return value.PadRight(length);
        }
        private string AlignRight(string value, int length = ROW_LENGTH)
        {
            return value.PadLeft(length);
        }
        /// <summary>
        /// Example: "ABC" at width 32 is left-padded to 17 characters (14 spaces), then
        /// right-padded to 32; text longer than the width comes back unchanged, not cut.
        /// </summary>
        private string AlignCenter(string value, int length = ROW_LENGTH)
        {
            return value.PadLeft(((length - value.Length) / 2) + value.Length).PadRight(length);
        }
        /// <summary>
        /// length must not be negative, or the string constructor throws.
        /// </summary>
        private string Repeat(char character, int length = ROW_LENGTH)
        {
            return new string(character, length);
        }
        #endregion
    }
}
