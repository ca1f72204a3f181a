/*
 * Static text helpers for the receipt layout: padding terms to a fixed width, merging standalone
 * percent signs into neighbouring terms, collapsing whitespace, and building runs of spaces or
 * dashes. The ref-based fitters rewrite the line only when the term count matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace si.renvilio.next.api_dll.conversion.obracun {
    class Tools {

        /// <summary>
        /// Tries two terms, then three. If neither applies, the line comes back unchanged, because
        /// the fitters assign it only on success.
        /// </summary>
        public static string FitLessThan4WordsToNChars(string line, int chars) {
            if (FitTwoTermsToNChars(ref line, chars)) {
                return line;
            }
            else if (FitThreeTermsToNChars(ref line, chars)) {
                return line;
            }

            return line;
        }

        /// <summary>
        /// Fails and leaves the line as is unless it has exactly two terms after percent merging
        /// and they fit. Example: "Skupaj 12,30" at width 20 gets 9 spaces between.
        /// </summary>
        public static bool FitTwoTermsToNChars(ref string line, int chars) {
            string[] parts = line.Split(new char[] { '\t', ' ' }).Where(y => !string.IsNullOrWhiteSpace(y)).ToArray();
            parts = concatenatePercentSignToPreviousOrNextTerm(parts);

            if (parts.Length != 2) return false;

            int remainingWhitespace = chars - parts[0].Length - parts[1].Length;

            if (remainingWhitespace < 0) return false;
            line = parts[0] + whitespace(remainingWhitespace) + parts[1];

            return true;
        }
        /// <summary>
        /// Has no overflow check. When the terms exceed the width, whitespace gets a negative count
        /// and returns "", so the terms run together.
        /// </summary>
        public static bool FitThreeTermsToNChars(ref string line, int chars) {
            string[] parts = line.Split(new char[] { '\t', ' ' }).Where(y => !string.IsNullOrWhiteSpace(y)).ToArray();
            parts = concatenatePercentSignToPreviousOrNextTerm(parts);

            if (parts.Length != 3) return false;

            int remainingWhitespace = chars - parts[0].Length - parts[1].Length - parts[2].Length;

            // An odd remainder puts the extra space in the second gap: 7 spare characters split
            // into 3 and 4.
            line = parts[0] + whitespace(remainingWhitespace / 2) + parts[1] + whitespace((remainingWhitespace / 2) + (remainingWhitespace % 2 == 0 ? 0 : 1)) + parts[2];
            return true;
        }

        /// <summary>
        /// When the terms do not fit, they are joined by a single space and the line exceeds the
        /// width.
        /// </summary>
        public static String FitTwoTermsToNChars(string term1, string term2, int chars) {
            int remainingWhitespace = chars - term1.Length - term2.Length;
            if (remainingWhitespace < 0) return term1 + " " + term2;
            return term1 + whitespace(remainingWhitespace) + term2;
        }

        public static string[] concatenatePercentSignToPreviousOrNextTerm(string line) {
            string[] parts = line.Split(" ");
            return concatenatePercentSignToPreviousOrNextTerm(parts);
        }

        /// <summary>
        /// A "%" token is appended to the previous term; a leading one is prefixed to the next
        /// term. ["DDV","22","%"] becomes ["DDV","22%"], and ["%","22"] becomes ["%22"].
        /// </summary>
        public static string[] concatenatePercentSignToPreviousOrNextTerm(string[] parts) {
            List<string> concat_parts = new List<string>();
            string emergency_hold = "";

            for (int i = 0; i < parts.Length; i++) {
                if (parts[i] == "%") {
                    if (concat_parts.Count > 0)
                        concat_parts[concat_parts.Count - 1] += "%";
                    else
                        emergency_hold = "%";
                    continue;
                }

                concat_parts.Add(emergency_hold + parts[i]);
                emergency_hold = "";
            }

            parts = concat_parts.ToArray();
            return parts;
        }

        /// <summary>
        /// Turns tabs and carriage returns into spaces, collapses runs of two or more spaces into
        /// one, and trims the ends.
        /// </summary>
        public static string removeRedundantWhitespace(string line) {
            line = line.Replace('\t', ' ');
            line = line.Replace('\r', ' ');

            RegexOptions options = RegexOptions.None;
            Regex regex = new Regex("[ ]{2,}", options);
            line = regex.Replace(line, " ");
            return line.Trim();
        }

        /// <summary>
        /// Returns an empty string for zero or negative counts, since the loop never runs.
        /// </summary>
        public static string whitespace(int chars) {
            string white = "";
            for (int i = 0; i < chars; i++)
                white += " ";
            return white;

        }

        public static string hr(int chars) {
            string line = "";
            for (int i = 0; i < chars; i++)
                line += "-";
            return line;
        }
    }
}
