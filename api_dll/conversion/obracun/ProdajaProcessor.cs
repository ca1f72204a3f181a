/*
 * Reformats a sales receipt, given as raw text lines, into a fixed-width text block. The input is
 * split at the first line that matches the DDV/Davek/Vrednost header: the lines after the first
 * two form the item section, and the header onward forms the tax section. Each item becomes two
 * lines, code and name followed by quantity and price. The tax lines are laid out in three
 * columns, and the final line is fitted with Tools. Dashed rules of the same width separate the
 * title, items and tax block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace si.renvilio.next.api_dll.conversion.obracun {
    class ProdajaProcessor {
        /// <summary>
        /// Target width in characters used for every padded line and rule.
        /// </summary>
        private int racunWidth;

        public ProdajaProcessor(int racunWidth) {
            this.racunWidth = racunWidth;
        }

        /// <summary>
        /// Expects the first two lines to be skipped before the items and at least one line
        /// matching the tax header; First throws InvalidOperationException when none matches.
        /// </summary>
        public string RearrangeToPrettyForm(List<string> resultArray) {
            string racun = Tools.FitTwoTermsToNChars("Šifra", "Artikel", racunWidth) + Environment.NewLine;
            racun += Tools.FitTwoTermsToNChars("Kol.", "Cena", racunWidth);


            // template matching to define postavke section
            Regex regex_postavkeHeaderEnd = new Regex(@"\b(DDV).*\b(Davek).*\b(Vrednost)");
            int postavkeEndIdx = resultArray
                .Select((x, i) => new Tuple<int, string>(i, x))
                .Where(x => regex_postavkeHeaderEnd.Match(x.Item2).Success)
                .First().Item1;

            List<string> postavkeSection = resultArray.Skip(2)
                .Take(postavkeEndIdx - 2).ToList();

            // define ddv section
            List<string> ddvSection = resultArray.Skip(postavkeEndIdx)
                .Take(resultArray.Count - postavkeEndIdx).ToList();



            // preprocess postavke section
            postavkeSection = postavkeSection.Select(x => string.Join(" ", x.Split("\t").Where(y => !string.IsNullOrWhiteSpace(y))))
                .ToList()
                .Select(x => {
                    // Lines containing "popust" keep only their tab-to-space join and are not
                    // split into code, name and price.
                    if (x.Contains("popust")) return x;

                    x = Tools.removeRedundantWhitespace(x);
                    var parts = x.Split(" ");
                    var sifra = parts[0];
                    // The last token counts as a price only if it contains a comma. Otherwise it
                    // is taken as the quantity and the price is left empty. Example: "123 Kruh
                    // beli 2 1,50" gives cena "1,50" and tecaj "2". "123 Kruh 2" gives tecaj "2"
                    // and cena "".
                    var cena_with_tecaj = parts[parts.Length - 1];
                    var kol = parts[parts.Length - 2];
                    int naziv_offset = 2;
                    string cena;
                    string tecaj;
                    if (cena_with_tecaj.Contains(',')) {
                        cena = cena_with_tecaj;
                        tecaj = kol;
                    }
                    else {
                        tecaj = cena_with_tecaj;
                        cena = "";
                        naziv_offset = 1;
                    }
                    // Keeps tokens after the code and before the tail; for five tokens and offset
                    // 2 that is indices 1 and 2, "Kruh beli".
                    string naziv = string.Join(" ", parts
                        .Where((z, idx) => {
                            return idx > 0 && idx < parts.Length - naziv_offset;
                        }));

                    string str1 = Tools.FitTwoTermsToNChars(sifra, naziv, racunWidth);
                    string str2 = Tools.FitTwoTermsToNChars(tecaj, cena, racunWidth);

                    // Joined with "\n" rather than Environment.NewLine, so one list entry prints
                    // as two lines.
                    return str1 + "\n" + str2;
                }).ToList();

            // post process ddv section
            ddvSection = DdvCumulative(ddvSection.ToArray());


            // build racun string
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(Tools.hr(racunWidth));
            builder.AppendLine(racun);
            builder.AppendLine(Tools.hr(racunWidth));

            postavkeSection.ForEach(x => builder.AppendLine(x));

            builder.AppendLine(Tools.hr(racunWidth));

            ddvSection.ForEach(x => builder.AppendLine(x));

            builder.AppendLine(Tools.hr(racunWidth));

            return builder.ToString();
        }

        /// <summary>
        /// Changes the given array in place; callers pass a ToArray copy. Every line except the
        /// last must split into at least three tokens, or ElementAt throws.
        /// </summary>
        private List<string> DdvCumulative(string[] curr_sect_lines) {
            // Re-joins the header with single spaces after attaching lone "%" tokens to a
            // neighbour, so "22 %" becomes one column value.
            curr_sect_lines[0] = string.Join(" ", Tools.concatenatePercentSignToPreviousOrNextTerm(curr_sect_lines[0].Split(new char[] { '\t', ' ' })));

            var parts = curr_sect_lines.Take(curr_sect_lines.Length - 1).Select(x => { // last element contains no cummulative values and doesn't need adjusment
                return x.Split(new char[] { ' ', '\t', '\r' }).Where(y => !string.IsNullOrWhiteSpace(y) || !string.IsNullOrEmpty(y)).ToArray();
            }).ToArray();


            // For a width of 40 this gives 13, 13 and 14. The third column takes the remainder, so
            // the three always sum to the width.
            int[] maxCols = new int[] {
                racunWidth / 3,
                racunWidth / 3,
                racunWidth - 2 * (racunWidth / 3)
            };
            // Zip stops at three columns, dropping extra tokens. A token equal to the first one is
            // left-aligned; others are right-aligned in their column.
            var adjustedWhitespace = parts.Select(x => x.Zip(maxCols, (xVal, maxColVal) => {
                if (xVal == x.ElementAt(0))
                    return string.Format(@"{0, -" + maxColVal + "}", xVal);
                else
                    return string.Format(@"{0, " + maxColVal + "}", xVal);
            }).ToArray()).ToArray();

            var correctedparts = adjustedWhitespace.Select(x => x.ElementAt(0) + x.ElementAt(1) + x.ElementAt(2)).ToArray();



            // The last line is only stripped of carriage returns and fitted as two or three terms;
            // it stays unchanged if neither fits.
            curr_sect_lines[curr_sect_lines.Length - 1] =
                Tools.FitLessThan4WordsToNChars(curr_sect_lines[curr_sect_lines.Length - 1]
                .Replace("\r", ""), racunWidth);

            var list = correctedparts.ToList();
            list.Add(curr_sect_lines[curr_sect_lines.Length - 1]);

            return list;
        }
    }

}
