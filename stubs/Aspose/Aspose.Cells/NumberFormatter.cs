// Part of the Aspose.Cells stand-in: shows a cell value the way Excel does under a number format (built-in id
// or custom code): sections for positive, negative, zero and text, digit placeholders, grouping, percent,
// literals and padding, and dates and times.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Aspose.Cells
{
    internal static class NumberFormatter
    {
        private static readonly Dictionary<int, string> BuiltInFormats = new Dictionary<int, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
            { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" },
            { 14, "m/d/yyyy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" }, { 18, "h:mm AM/PM" },
            { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" }, { 22, "m/d/yyyy h:mm" },
            { 37, "#,##0 ;(#,##0)" }, { 38, "#,##0 ;[Red](#,##0)" }, { 39, "#,##0.00;(#,##0.00)" },
            { 40, "#,##0.00;[Red](#,##0.00)" }, { 45, "mm:ss" }, { 46, "[h]:mm:ss" }, { 47, "mm:ss.0" },
            { 48, "##0.0E+0" }, { 49, "@" },
        };

        public static string Format(object value, Style style)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }
            string code;
            if (!string.IsNullOrEmpty(style.Custom))
            {
                code = style.Custom;
            }
            else if (!BuiltInFormats.TryGetValue(style.Number, out code))
            {
                code = "General";
            }
            var sections = SplitSections(code);

            if (!(value is double))
            {
                var text = Convert.ToString(value, CultureInfo.CurrentCulture);
                var textSection = sections.Count == 4 ? sections[3] : (sections.Count == 1 && sections[0].Contains("@") ? sections[0] : null);
                return textSection == null ? text : Literals(textSection).Replace("@", text);
            }

            double number = (double)value;
            string section = sections[0];
            // Conditions such as [>100] play no part in choosing the section here, while Excel
            // picks the section by them.
            if (number < 0 && sections.Count >= 2)
            {
                section = sections[1];
                number = -number;
            }
            else if (number == 0 && sections.Count >= 3)
            {
                section = sections[2];
            }

            if (string.Equals(section.Trim(), "General", StringComparison.OrdinalIgnoreCase) || section.Trim().Length == 0)
            {
                return FormatGeneral(number);
            }
            if (IsDateFormat(section))
            {
                return FormatDate(number, section);
            }
            return number.ToString(ToNetNumberFormat(section), CultureInfo.CurrentCulture);
        }

        private static string FormatGeneral(double number)
        {
            return Math.Round(number, 10).ToString("G11", CultureInfo.CurrentCulture);
        }

        private static List<string> SplitSections(string code)
        {
            var sections = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == '\\' && !quoted && i + 1 < code.Length)
                {
                    current.Append(c).Append(code[++i]);
                    continue;
                }
                else if (c == ';' && !quoted)
                {
                    sections.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            sections.Add(current.ToString());
            return sections;
        }

        // Removes colours and conditions ([Red], [>100]); padding (_x) becomes a space and fill (*x) is dropped.
        private static string ToNetNumberFormat(string section)
        {
            var result = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < section.Length; i++)
            {
                char c = section[i];
                if (quoted)
                {
                    result.Append(c);
                    quoted = c != '"';
                    continue;
                }
                switch (c)
                {
                    case '"':
                        quoted = true;
                        result.Append(c);
                        break;
                    case '[':
                        int end = section.IndexOf(']', i);
                        i = end < 0 ? section.Length : end;
                        break;
                    case '_':
                        result.Append(' ');
                        i++;
                        break;
                    case '*':
                        i++;
                        break;
                    case '\\':
                        if (i + 1 < section.Length)
                        {
                            result.Append('\\').Append(section[++i]);
                        }
                        break;
                    // ? becomes #, so an insignificant digit is dropped instead of being padded
                    // with a space as Excel does.
                    case '?':
                        result.Append('#');
                        break;
                    case '@':
                        break;
                    default:
                        result.Append(c);
                        break;
                }
            }
            return result.ToString();
        }

        private static string Literals(string section)
        {
            return ToNetNumberFormat(section).Replace("\"", string.Empty).Replace("\\", string.Empty);
        }

        private static bool IsDateFormat(string section)
        {
            bool quoted = false;
            for (int i = 0; i < section.Length; i++)
            {
                char c = section[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '\\')
                {
                    i++;
                }
                else if (!quoted && c == '[')
                {
                    int end = section.IndexOf(']', i);
                    var inner = end < 0 ? string.Empty : section.Substring(i + 1, end - i - 1).ToLowerInvariant();
                    if (inner == "h" || inner == "hh" || inner == "m" || inner == "mm" || inner == "s" || inner == "ss")
                    {
                        return true;
                    }
                    i = end < 0 ? section.Length : end;
                }
                else if (!quoted && "yYdDhHsS".IndexOf(c) >= 0)
                {
                    return true;
                }
                else if (!quoted && (c == 'm' || c == 'M') && section.IndexOf('0') < 0 && section.IndexOf('#') < 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static string FormatDate(double number, string section)
        {
            // FromOADate counts from 30 December 1899 and has no 29 February 1900, so serials
            // below 61 come out one day earlier than in Excel, whose serial 1 is 1 January 1900.
            var date = DateTime.FromOADate(number);
            bool twelveHour = section.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0
                || section.IndexOf("A/P", StringComparison.OrdinalIgnoreCase) >= 0;
            var tokens = new List<string>();
            bool quoted = false;
            var literal = new StringBuilder();
            for (int i = 0; i < section.Length; i++)
            {
                char c = section[i];
                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }
                if (quoted)
                {
                    literal.Append(c);
                    continue;
                }
                if (c == '\\' && i + 1 < section.Length)
                {
                    literal.Append(section[++i]);
                    continue;
                }
                if (c == '[')
                {
                    int end = section.IndexOf(']', i);
                    var inner = end < 0 ? string.Empty : section.Substring(i + 1, end - i - 1).ToLowerInvariant();
                    i = end < 0 ? section.Length : end;
                    // Only elapsed hours are kept: [m] and [s] add nothing here, while Excel shows
                    // total minutes or seconds.
                    if (inner.StartsWith("h"))
                    {
                        FlushLiteral(tokens, literal);
                        tokens.Add("[h]");
                    }
                    continue;
                }
                if (string.Compare(section, i, "AM/PM", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FlushLiteral(tokens, literal);
                    tokens.Add("AM/PM");
                    i += 4;
                    continue;
                }
                if (string.Compare(section, i, "A/P", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FlushLiteral(tokens, literal);
                    tokens.Add("A/P");
                    i += 2;
                    continue;
                }
                char lower = char.ToLowerInvariant(c);
                if ("ydhms".IndexOf(lower) >= 0)
                {
                    FlushLiteral(tokens, literal);
                    int run = 1;
                    while (i + run < section.Length && char.ToLowerInvariant(section[i + run]) == lower)
                    {
                        run++;
                    }
                    tokens.Add(new string(lower, run));
                    i += run - 1;
                    continue;
                }
                if (c == '.' && i + 1 < section.Length && section[i + 1] == '0')
                {
                    FlushLiteral(tokens, literal);
                    int run = 0;
                    while (i + 1 + run < section.Length && section[i + 1 + run] == '0')
                    {
                        run++;
                    }
                    tokens.Add("." + new string('0', run));
                    i += run;
                    continue;
                }
                literal.Append(c);
            }
            FlushLiteral(tokens, literal);

            var result = new StringBuilder();
            var culture = CultureInfo.CurrentCulture;
            for (int t = 0; t < tokens.Count; t++)
            {
                var token = tokens[t];
                if (token.StartsWith("\u0001"))
                {
                    result.Append(token.Substring(1));
                    continue;
                }
                switch (token[0])
                {
                    case 'y':
                        result.Append(token.Length <= 2 ? date.ToString("yy", culture) : date.ToString("yyyy", culture));
                        break;
                    case 'd':
                        result.Append(token.Length == 1 ? date.Day.ToString(culture) : token.Length == 2 ? date.ToString("dd", culture)
                            : token.Length == 3 ? date.ToString("ddd", culture) : date.ToString("dddd", culture));
                        break;
                    case 'h':
                        int hour = twelveHour ? (date.Hour % 12 == 0 ? 12 : date.Hour % 12) : date.Hour;
                        result.Append(token.Length == 1 ? hour.ToString(culture) : hour.ToString("00", culture));
                        break;
                    case 's':
                        result.Append(token.Length == 1 ? date.Second.ToString(culture) : date.ToString("ss", culture));
                        break;
                    case 'm':
                        if (IsMinute(tokens, t))
                        {
                            result.Append(token.Length == 1 ? date.Minute.ToString(culture) : date.ToString("mm", culture));
                        }
                        else
                        {
                            result.Append(token.Length == 1 ? date.Month.ToString(culture) : token.Length == 2 ? date.ToString("MM", culture)
                                : token.Length == 3 ? date.ToString("MMM", culture) : token.Length == 4 ? date.ToString("MMMM", culture)
                                : date.ToString("MMMM", culture).Substring(0, 1));
                        }
                        break;
                    case '[':
                        result.Append(Math.Floor(number * 24).ToString(culture));
                        break;
                    case '.':
                        result.Append(date.ToString("." + new string('f', token.Length - 1), culture));
                        break;
                    case 'A':
                        result.Append(token == "AM/PM" ? (date.Hour < 12 ? "AM" : "PM") : (date.Hour < 12 ? "A" : "P"));
                        break;
                }
            }
            return result.ToString();
        }

        // m is minutes right after an hour or right before a second (literals between them don't count).
        private static bool IsMinute(List<string> tokens, int index)
        {
            for (int t = index - 1; t >= 0; t--)
            {
                if (tokens[t].StartsWith("\u0001"))
                {
                    continue;
                }
                if (tokens[t][0] == 'h' || tokens[t] == "[h]")
                {
                    return true;
                }
                break;
            }
            for (int t = index + 1; t < tokens.Count; t++)
            {
                if (tokens[t].StartsWith("\u0001"))
                {
                    continue;
                }
                return tokens[t][0] == 's';
            }
            return false;
        }

        private static void FlushLiteral(List<string> tokens, StringBuilder literal)
        {
            if (literal.Length > 0)
            {
                tokens.Add("\u0001" + literal);
                literal.Clear();
            }
        }
    }
}
