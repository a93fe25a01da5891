/*
 * String helpers for parsing, cleanup and display, most of which expect non-null input. The
 * compiled EscapeExcelMacroRegex combines three alternatives that flag text a spreadsheet could
 * take as a formula.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SupportLibrary.Extensions
{
    public static class StringExtensions
    {
        private const string IsFirstCharacterInList = "^([@\\+=])";
        private const string IsFirstCharacterMinusFolloewdByNonDigit = "(^[-]\\D)";
        private const string NumbersOrSeparators = "0-9\\:\\;\\,\\.";
        private const string UnicodeMinusSign = "−";
        private static readonly string[] WinFormsSpecialChars = { "&" };
        /// <summary>
        /// Matches '-' and digits followed either by a character that is not a digit, separator or
        /// whitespace, or by digits or separators and then '(', '[' or a letter. So "-1+2" and
        /// "-5abc" match, while "-1.5" and "-3" do not.
        /// </summary>
        private static readonly string ThirdAlternative = $"(^[-]\\d+([^{NumbersOrSeparators}\\s]+|[{NumbersOrSeparators}]+[\\(\\[a-z]))";
        private static readonly Regex EscapeExcelMacroRegex = new Regex($"{IsFirstCharacterInList}|{IsFirstCharacterMinusFolloewdByNonDigit}|{ThirdAlternative}", RegexOptions.Compiled | RegexOptions.IgnoreCase);


        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static double ToDouble(this string value)
        {
            var result = 0d;

            if (value == null)
            {
                return result;
            }

            // Commas become dots before an invariant parse, so "1,5" gives 1.5. But "1,000.5"
            // becomes "1.000.5", which fails to parse and yields 0.
            double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);

            return result;
        }

        public static string StripWinFormsSpecialCharacters(this string value)
        {
            foreach (var specialCharacter in WinFormsSpecialChars)
            {
                value = value.Replace(specialCharacter, "");
            }

            return value;
        }

        public static string EscapeExcelMacroInjection(this string input)
        {
            // The returned text is trimmed either way. A match is also prefixed with an
            // apostrophe, so " =SUM(A1)" becomes "'=SUM(A1)".
            input = input.Trim();

            if (!EscapeExcelMacroRegex.IsMatch(input))
            {
                return input.Trim();
            }

            return $"'{input}";
        }

        public static string ControllerName(this string fullName)
        {
            // Returns the text before the first "Controller", so "HomeController" gives "Home".
            // Without it, IndexOf is -1 and Substring throws.
            return fullName.Substring(0, fullName.IndexOf("Controller"));
        }

        /// <summary>
        /// Each CRLF, lone CR or LF counts as one line ending, so "a\r\nb" gets a single
        /// replacement.
        /// </summary>
        public static string ReplaceLineEndings(this string input, string replaceWith) => Regex.Replace(input, @"\r\n?|\n", replaceWith);

        public static string NormalizeMinusSign(this string input) => input?.Replace(UnicodeMinusSign, "-"); 

        public static bool ToBoolean(this string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Accepts "1", "0" and, after trimming and case-insensitively, "true" or "false".
            // Anything else makes bool.Parse throw FormatException.
            input = input.Trim().ToLower();

            switch (input)
            {
                case "1":
                    return true;
                case "0":
                    return false;
                default:
                    return bool.Parse(input);
            }
        }

        public static bool TryToBoolean(this string input, out bool result)
        {
            try
            {
                result = input.ToBoolean();
                return true;
            }
            catch (ArgumentNullException)
            {
                result = false;
                return false;
            }
            catch (FormatException)
            {
                result = false;
                return false;
            }
        }

        public static string Truncate(this string input, int maxLength)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // "abcdef" with maxLength 3 gives "abc". A negative maxLength makes Substring throw
            // ArgumentOutOfRangeException.
            return input.Length <= maxLength ? input : input.Substring(0, maxLength);
        }
    }

}
