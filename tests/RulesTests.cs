/*
 * Calls the conversion and rule code of api_dll and the common libraries directly in the test
 * process, with no services started. It covers number, date and encoding conversion, OLE colours,
 * the URL-encoded info header, model-state errors, login error texts, and the converters that turn
 * pipe-separated Renvilio text, read from data files, into parameter, POS, table, receipt, report
 * and navigation models, and one way back. Only ExecutorController needs configuration, and it
 * gets it from an in-memory collection. Each test builds its own inputs, so the tests don't depend
 * on one another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using si.renvilio.next.api_dll.conversion;
using si.renvilio.next.api_dll.logic;
using si.renvilio.next.api_dll.models;
using si.renvilio.next.common.conversion;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common_mvc.errors;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.executor.models;
using Xunit;
using static tests.Services;

namespace tests
{
    /// <summary>
    /// The conversions and rules that the jobs rest on, in process.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// An empty ControllerBase subclass gives a ModelState to test the extension on, without
        /// the MVC pipeline.
        /// </summary>
        private class Controller : ControllerBase
        {
        }

        [Fact]
        public void TypeConverter_writes_and_reads_Slovene_or_invariant_numbers_and_exact_dates()
        {
            // True selects Slovene separators, point for groups and comma for decimals. False
            // gives invariant ones, so 1234.5 becomes 1,234.50.
            Assert.Equal("1.234,50", TypeConverter.DecimalToString(1234.5m, "###,###,##0.00", true));
            Assert.Equal("1,234.50", TypeConverter.DecimalToString(1234.5m, "###,###,##0.00", false));
            // Optional ## decimals keep only the digits needed: 9.5 gives 9,5.
            Assert.Equal("9,5", TypeConverter.DoubleToString(9.5, "###,###,##0.##", true));
            Assert.Equal(1234.5m, TypeConverter.StringToDecimal("1.234,50", true));
            Assert.Equal(12.5, TypeConverter.StringToDouble("12.5", false));
            Assert.Equal("2026-12-01", TypeConverter.ReformatDateTime("01.12.2026", "dd.MM.yyyy", "yyyy-MM-dd"));
            // The parse is exact: a day written with one digit doesn't match dd and throws.
            Assert.Throws<FormatException>(() => TypeConverter.StringToDateTime("1.12.2026", "dd.MM.yyyy"));
            // Text that isn't a number throws instead of giving a default.
            Assert.Throws<FormatException>(() => TypeConverter.StringToInteger("Gotovina"));
            Assert.Equal("Šifranti", TypeConverter.ReencodeString("Šifranti", "windows-1250", "utf-8"));
        }

        [Fact]
        public void ColorConverter_turns_OLE_BGR_colours_into_RGB_hex()
        {
            // OLE colours hold blue in the high byte and red in the low byte. So 255 = 0x0000FF is
            // red #FF0000, and 16711680 = 0xFF0000 is blue #0000FF.
            Assert.Equal(new[] { "#FF0000", "#00FF00", "#0000FF", "#FFFFFF" },
                new[] { "255", "65280", "16711680", "16777215" }.Select(ColorConverter.OleToHex));
        }

        [Fact]
        public void HttpConverter_decodes_the_URL_encoded_info_header()
        {
            // Plus signs, a percent sign, a space and ž must survive decoding unchanged in the
            // three fields.
            var info = HttpConverter.DecodeAndDeserialize<DllInfo>(Info("ana+ž", "dev 1", "a%b+c"), Encoding.UTF8);
            Assert.Equal(("ana+ž", "dev 1", "a%b+c"), (info.UserName, info.DeviceIdentifier, info.Password));
        }

        [Fact]
        public void ModelStateExtensions_find_the_first_error_message_or_its_exception()
        {
            var controller = new Controller();
            // No errors gives an empty string, not null.
            Assert.Equal(string.Empty, controller.FindFirstModelStateError());
            controller.ModelState.TryAddModelException("Body", new InvalidOperationException("Bad JSON"));
            controller.ModelState.AddModelError("Client", "The Client field is required.");
            // The exception added first wins over the later message, and its own message is
            // returned. The extension is called here as a static method.
            Assert.Equal("Bad JSON", ModelStateExtensions.FindFirstModelStateError(controller));
        }

        [Fact]
        public void RenvilioException_finds_the_Slovene_text_of_a_login_error_inside_a_quoted_message()
        {
            // The message is wrapped in plain and escaped quotes, as if it had been JSON-encoded
            // twice. Both checks must still find the login error inside.
            string quoted = "\"\\\"" + RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_WRONG_PASSWORD) + "\\\"\"";
            Assert.True(RenvilioException.IS_LOGIN_ERROR(quoted));
            Assert.Equal("Napačno geslo.", RenvilioException.GET_CONCRETE_ERROR(quoted));
            Assert.False(RenvilioException.IS_LOGIN_ERROR("Initialization error"));
        }

        [Fact]
        public void ParametersConverter_reads_Renvilio_parameters_and_writes_the_values_back()
        {
            // Two files joined into one input. ToDictionary also requires every element Code to be
            // unique.
            var groups = ParametersConverter.FromBiroLang(DataFile("Cumulative_Parameters.txt") + DataFile("CodeList_Parameters.txt"));
            var elements = groups.SelectMany(g => g.Elements).ToDictionary(e => e.Code);
            Assert.Equal(("DatePicker", "2026-12-01"), (elements["DATOD"].Type, elements["DATOD"].Value));
            Assert.Equal(("HourPicker", "23:59"), (elements["URA"].Type, elements["URA"].Value));
            Assert.Equal("RadioGroup", groups.Single(g => g.Label == "Prikaz").Type);
            Assert.Equal(new[] { "A", "B", "C" }, elements["SKUP"].DataSet);
            Assert.Equal((true, true, "SIFRA"), (elements["SKUP"].HasEvent, elements["SKUP"].HasButton, elements["SKUP"].CodeListKeyColumn));
            Assert.Equal(("right", 1, 100), (elements["KOL"].TextAlignment, elements["KOL"].MinValue, elements["KOL"].MaxValue));
            // A line whose codes the converter doesn't know throws KeyNotFoundException rather
            // than being skipped.
            Assert.Throws<KeyNotFoundException>(() => ParametersConverter.FromBiroLang("X|Oznaka|99|||Skupina|FFLF|0||||"));

            // ToBiroLang writes Code|value lines, each ending with Environment.NewLine. Hour
            // pickers become 24 for 23:59 and 08 for 08:00, true becomes -1, false becomes empty,
            // and input values pass as they are.
            Assert.Equal(string.Join(Environment.NewLine, "URA|24", "OD|08", "DNEVNO|-1", "ZALOGA|", "SIFRA|001", ""), ParametersConverter.ToBiroLang(new List<ParametersElement>
            {
                new ParametersElement { Code = "URA", Type = "HourPicker", Value = "23:59" },
                new ParametersElement { Code = "OD", Type = "HourPicker", Value = "08:00" },
                new ParametersElement { Code = "DNEVNO", Type = "RadioButton", Value = "true" },
                new ParametersElement { Code = "ZALOGA", Type = "CheckBox", Value = "false" },
                new ParametersElement { Code = "SIFRA", Type = "Input", Value = "001" }
            }));
        }

        [Fact]
        public void POSConverter_joins_a_table_split_over_two_lines_sorts_pairs_and_rejects_unknown_codes()
        {
            var tables = POSConverter.ElementsFromBiroLang(DataFile("POS_Get.txt"));
            // The fourth table is checked, including its colour turned into hex.
            Assert.Equal((4, "Terasa", "Vacant", "#00FFFF"), (tables[3].Index, tables[3].Description, tables[3].Status, tables[3].BackgroundColor));
            Assert.Throws<KeyNotFoundException>(() => POSConverter.ElementsFromBiroLang("1|Miza|T1|X|0|0"));

            Assert.Equal(new[] { 1, 2, 3 }, POSConverter.PairListFromBiroLang(DataFile("POS_PaymentMethods.txt")).Select(p => p.Id));
            // An unknown payment-method mark throws FormatException with a Slovene message that
            // names the mark.
            var error = Assert.Throws<FormatException>(() => POSConverter.PairListFromBiroLang("Gotovina|G"));
            Assert.Equal("Neustrezna oznaka metode plačila: G", error.Message);
        }

        [Fact]
        public void DataConverter_reads_column_widths_and_the_header_sum_and_coloured_cells()
        {
            var data = DataConverter.FromBiroLang(DataFile("CodeList_Data.txt"));
            Assert.Equal(new[] { 190, 380, 152 }, data.ColumnWidths);
            // Column 1 is typed Header in the first row and Sum in the last.
            Assert.Equal(new[] { "Header", "Normal", "Normal", "Sum" }, data.Rows.Select(r => r.Columns[1].Type));
            var cell = data.Rows[2].Columns[2];
            Assert.Equal(("right", "middle", true, "#FF0000", "#FFFF00"), (cell.HorizontalAlignment, cell.VerticalAlignment, cell.FontBold,
                cell.ForegroundColor, cell.BackgroundColor));
        }

        [Fact]
        public void InvoiceParser_and_Invoice_format_a_32_column_receipt_with_discounts_taxes_and_QR_code()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // Renvilio writes "2,10" whatever the culture
            var values = si.renvilio.next.common.serialization.Serializer.FromJson<Dictionary<string, string>>(DataFile("POS_RecreateInvoiceLocal.txt"));
            var invoice = POSConverter.InvoiceFromBiroLang(values);
            var rows = invoice.Data.Select(r => r.Text).ToList();
            // Receipt lines are 32 characters wide, with the amounts aligned to the right.
            Assert.Contains("10,00      15,00% 0.00%     8,50", rows);
            Assert.Contains("9,5           11,05         1,05", rows);
            Assert.Contains("Kartica                     2,10", rows);
            Assert.Equal("Large", invoice.Data.Single(r => r.Text.StartsWith("Znesek z DDV")).Font);
            Assert.Equal(new[] { "KOPIJA: 1", "ZOI: a7e5f55e1dbb48b799268e1a6d8618a3", "EOR: 4e7c8a2b-93f1-4d6e-b5a0-1c2d3e4f5a6b" }, rows.Skip(rows.Count - 3));
            string qr = invoice.QrCode;
            // The QR code has 60 digits, and positions 39 to 58 hold 8 fixed digits followed by 12
            // more.
            Assert.Equal((60, "12345678" + "261210140509"), (qr.Length, qr.Substring(39, 20)));
            // The last digit must equal the sum of the first 59 digits modulo 10.
            Assert.Equal(qr.Take(59).Sum(c => c - '0') % 10, qr[59] - '0');

            var order = POSConverter.OrderFromBiroLang(values).Data.Select(r => r.Text).ToList();
            // An order built from the same values has no ZOI line and no payment-method line.
            Assert.DoesNotContain(order, r => r.StartsWith("ZOI") || r.StartsWith("Način plačila"));
        }

        [Fact]
        public void ObracunParser_and_Formatter_lay_out_the_daily_report_in_32_columns()
        {
            var rows = POSConverter.InvoiceFromObracun(DataFile("POS_ZObracun.txt").Split("\n")).Data.Select(r => r.Text).ToList();
            // The third row is the report title.
            Assert.Equal("Z OBRAČUN št. 57", rows[2]);
            Assert.Contains("001                Kava z mlekom", rows);
            Assert.Contains("12                         21,60", rows);
            Assert.Contains("DDV%           Davek    Vrednost", rows);
            Assert.Contains("Skupaj:                    87,85", rows);
            Assert.Contains("Popust 10%                  4,25", rows);
            Assert.Contains("Blagajno zaključil: Ana Novak", rows);

            // Adds a voucher section and splits the card payment so the totals still agree: 7,85 +
            // 20,00 = 27,85.
            string withVouchers = DataFile("POS_ZObracun.txt")
                .Replace("NAČINI PLAČILA", "Bon\nŠifra\tArtikel\tKol\tVrednost\n090\tDarilni bon\t1\t20,00\nDDV %\tDavek\tVrednost\n0%\t0,00\t20,00\nSkupaj:\t20,00\nNAČINI PLAČILA")
                .Replace("Kartica\t27,85", "Kartica\t7,85\nBon\t20,00");
            rows = POSConverter.InvoiceFromObracun(withVouchers.Split("\n")).Data.Select(r => r.Text).ToList();
            Assert.Contains("090                  Darilni bon", rows); // the section "Bon", whose name also starts a payment line
            // The Bon payment line must still be read as a payment.
            Assert.Contains("Bon                        20,00", rows);
        }

        [Fact]
        public void NavigationConverter_builds_the_menu_tree_and_types_the_item_description()
        {
            var root = NavigationConverter.HierarchyFromBiroLang(DataFile("Navigation_Hierarchy.txt"));
            Assert.Equal(new[] { "Šifranti", "Kumulative" }, root.Children.Select(c => c.Label));
            Assert.Equal(("21", "KUM_PRO", "Promet po artiklih"), (root.Children[1].Children[0].Id, root.Children[1].Children[0].IDName, root.Children[1].Children[0].Label));
            // The first field of the item description decides the Type.
            Assert.Equal(new[] { "Cumulative", "CodeList", "Special" },
                new[] { "Kumulativa|K1|", "Šifrant|S1|", "Poročilo|P1|" }.Select(v => NavigationConverter.ItemDescriptionFromBiroLang(v).Type));
        }

        [Fact]
        public void ExecutorController_refuses_a_call_without_session()
        {
            // Only these two executor settings are supplied.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Executor:Lifetime"] = "60",
                ["Executor:CleanupInterval"] = "60"
            }).Build();
            var controller = new ExecutorController(configuration, NullLogger<ExecutorController>.Instance);
            var info = new DllInfo { UserName = "ana", DeviceIdentifier = "dev1", PoslovnoLeto = "2026" };
            // Both method types get the same refusal while no client exists.
            foreach (string type in new[] { "POS", "COLLECTFAILED" })
            {
                var response = controller.Execute(new ExecutorRequest { Info = info, Method = new Method { Type = type } });
                Assert.Equal((false, "Please log in again. Your client has been terminated."), (response.Success, response.Message));
            }

            // The refused calls must not have created a client as a side effect.
            Assert.False(controller.HasClient(ExecutorIdentifier.FromDllInfo(info)));
        }
    }
}
