/*
 * Defines two shared, case-insensitive regular expressions for finding value-like tokens in text.
 * The type has no methods, so callers run Match, Matches or Replace on these patterns directly.
 * The wider pattern finds several kinds of token: dates written with month names, slash or hyphen
 * dates with optional times, digit numbers with separators, decimals or parentheses, English
 * number words from zero to ninety-nine, and a fixed list of words and marks such as nil, n/a or a
 * lone em dash. The narrower pattern finds just the number words and nil, nill and null. Both rely
 * on .NET trying alternatives left to right at each position, so longer forms are listed before
 * the shorter words they begin with.
 */
using System.Text.RegularExpressions;

namespace Jalvono.MAX.Common.Utilities
{
    /// <summary>
    /// Holds no state besides its two readonly fields, which are built once when the type is first
    /// used and then shared by every caller; Regex objects are immutable, so both can be matched
    /// from several threads at once.
    /// </summary>
    public static class WordToNumberConverter
    {
        /// <summary>
        /// Because alternatives are tried in order at each position, dates win over plain numbers.
        /// In "5 January 2020" the day-before-month branch takes "5", the space, "January" and "
        /// 2020" as one match instead of a lone "5". "March 3rd, 2021" takes the " 3rd" suffix
        /// branch, then ", 2021". "12/31/2020 10:30 PM" hits the first slash branch, whose dots
        /// accept any one character. "(1,234.50)" matches with its parentheses, and "twenty-one"
        /// matches whole because the compounds come before "twenty". IgnoreCase lets "pm" or "N/A"
        /// match.
        /// </summary>
        public static readonly Regex RegexWordDatesAndWordNumbers = new Regex(@"((\b((January)|(February)|(March)|(April)|(May)|(June)|(July)|(August)|(September)|(October)|(November)|(December))\b"
                                                            + @"((\s\d{4})|(\s\d{2}th)|(\s\d{2}nd)|(\s\d{2}st)|(\s\d{2}rd)|(\s\d{1}th)|(\s\d{1}nd)|(\s\d{1}rd)|(\s\d{1}st)|(\s\d{2})|(\,\s\d{4})|(\s\d{1})|" 
                                                            + @"(\sof)|(\sFirst)|(\sSecond)|(\sThird)|(\sFourth)|(\sFifth)|(\sSixth)|(\sSeventh)|(\sEighth)|(\sNinth)|(\sTenth)|(\sEleventh)|(\sTwelfth)|"
                                                            + @"(\sThirteenth)|(\sFourteenth)|(\sFifteenth)|(\sSixteenth)|(\sSeventeenth)|(\sEighteenth)|(\sNineteenth)|(\sTwentieth)|(\sTwenty First)|(\sTwenty-First)|"
                                                            + @"(\sTwenty Second)|(\sTwenty-Second)|(\sTwenty Third)|(\sTwenty-Third)|(\sTwenty Fourth)|(\sTwenty-Fourth)|(\sTwenty Fifth)|(\sTwenty-Fifth)|(\sTwenty Sixth)|(\sTwenty-Sixth)|"
                                                            + @"(\sTwenty Seventh)|(\sTwenty-Seventh)|(\sTwenty Eighth)|(\sTwenty-Eighth)|(\sTwenty Ninth)|(\sTwenty-Ninth)|(\sThirtieth)|(\sThirty First)|(\sThirty-First)?)((\s\d{4})|(\s\d{2})|(\,\s\d{4})|(\,\s\d{2})?))"

                                                            + @"|(\b((\d)|(\d{2})|(\d+..))\b\ \b" + @"((January)|(February)|(March)|(April)|(May)|(June)|(July)|(August)|(September)|(October)|(November)|(December))"
                                                            + @"\b((\,\s\d{4})|(\,\s\d{2})|(\s\d{4})|(\s\d{2})?))"

                                                            + @"|([0-9]*/[0-9]*/[0-9]*.[0-9]*:[0-9]*.((AM)|(PM)))"

                                                            + @"|([0-9]*-[0-9]*-[0-9]*.[0-9]*:[0-9]*.((AM)|(PM)))"

                                                            + @"|([0-9]*-[0-9]*-[0-9]*.[0-9]*:[0-9]*)"

                                                            + @"|([0-9]*/[0-9]*/[0-9]*.[0-9]*:[0-9]*)"

                                                            + @"|([0-9]*/[0-9]*/[0-9]*)"

                                                            + @"|([0-9]*-[0-9]*-[0-9]*)"

                                                            + @"|(-?\.?\d+([,]?\d+)*(\.\d+)*)|(\(-?\.?\d+([,]?\d+)*(\.\d+)*\))"

                                                            + @"|(\bnill\b)|(\bnil\b)"

                                                            + @"|(\bnull\b)"

                                                            + @"|((?<=(\s|^))—(?=(\s|$)))"

                                                            + @"|(\bno\b)"

                                                            + @"|(\bnone\b)" 

                                                            + @"|(\bissued\b)" 

                                                            + @"|(\boutstanding\b)"

                                                            + @"|(\bimmaterial\b)" 

                                                            + @"|(\bauthorized\b)" 

                                                            + @"|(\bn/a\b)" 

                                                            + @"|(\bn\\a\b)" 

                                                            + @"|(\bna\b)" 
                                                            
                                                            + @"|(\bninety\b((\s)|(-))\bone\b)" 
                                                            
                                                            + @"|(\bninety\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bninety\b((\s)|(-))\beight\b)"

                                                            + @"|(\bninety\b((\s)|(-))\bnine\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bone\b)"

                                                            + @"|(\beighty\b((\s)|(-))\btwo\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bthree\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bfour\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bfive\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bsix\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bseven\b)"

                                                            + @"|(\beighty\b((\s)|(-))\beight\b)"

                                                            + @"|(\beighty\b((\s)|(-))\bnine\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bone\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\beight\b)"

                                                            + @"|(\bseventy\b((\s)|(-))\bnine\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bone\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\beight\b)"

                                                            + @"|(\bsixty\b((\s)|(-))\bnine\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bone\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\beight\b)"

                                                            + @"|(\bfifty\b((\s)|(-))\bnine\b)"
                                                            
                                                            + @"|(\bforty\b((\s)|(-))\bone\b)"

                                                            + @"|(\bforty\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bforty\b((\s)|(-))\beight\b)"

                                                            + @"|(\bforty\b((\s)|(-))\bnine\b)"
                                                            
                                                            + @"|(\bthirty\b((\s)|(-))\bone\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\btwo\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bthree\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bfour\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bfive\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bsix\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bseven\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\beight\b)"

                                                            + @"|(\bthirty\b((\s)|(-))\bnine\b)"
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bone\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\btwo\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bthree\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bfour\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bfive\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bsix\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bseven\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\beight\b)" 
                                                            
                                                            + @"|(\btwenty\b((\s)|(-))\bnine\b)" 
                                                            
                                                            + @"|(\bzero\b)" 
                                                            
                                                            + @"|(\bone\b)" 
                                                            
                                                            + @"|(\btwo\b)" 
                                                            
                                                            + @"|(\bthree\b)" 
                                                            
                                                            + @"|(\bfour\b)" 
                                                            
                                                            + @"|(\bfive\b)" 
                                                            
                                                            + @"|(\bsix\b)" 
                                                            
                                                            + @"|(\bseven\b)" 
                                                            
                                                            + @"|(\beight\b)" 
                                                            
                                                            + @"|(\bnine\b)" 
                                                            
                                                            + @"|(\bten\b)" 
                                                            
                                                            + @"|(\beleven\b)" 
                                                            
                                                            + @"|(\btwelve\b)" 
                                                            
                                                            + @"|(\bthirteen\b)" 
                                                            
                                                            + @"|(\bfourteen\b)" 
                                                            
                                                            + @"|(\bfifteen\b)" 
                                                            
                                                            + @"|(\bsixteen\b)" 
                                                            
                                                            + @"|(\bseventeen\b)"
                                                            
                                                            + @"|(\beighteen\b)"
                                                            
                                                            + @"|(\bnineteen\b)"

                                                            + @"|(\bninety\b)"

                                                            + @"|(\beighty\b)"

                                                            + @"|(\bseventy\b)"

                                                            + @"|(\bsixty\b)"

                                                            + @"|(\bfifty\b)"

                                                            + @"|(\bforty\b)"

                                                            + @"|(\bthirty\b)"

                                                            + @"|(\btwenty\b)"

                                                            + @"|(\b((x)|(xx))\b))", RegexOptions.IgnoreCase);


        /// <summary>
        /// Matches number words from zero to ninety-nine plus nil, nill and null, without the
        /// dates, digits or other words of the wider pattern. Tens and units join by exactly one
        /// space or hyphen, so "Forty-Two" is one match. In "forty  two", with two spaces, the
        /// compound branch fails and the bare tens branch, listed later, takes "forty", leaving
        /// "two" as a separate match. The \b anchors keep "one" from matching inside "money" and
        /// "ten" inside "often".
        /// </summary>
        public static readonly Regex RegexWordNumbers = new Regex(@"((\bninety\b((\s)|(-))\bone\b)" + @"|(\bninety\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bninety\b((\s)|(-))\bthree\b)" + @"|(\bninety\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bninety\b((\s)|(-))\bfive\b)" + @"|(\bninety\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bninety\b((\s)|(-))\bseven\b)" + @"|(\bninety\b((\s)|(-))\beight\b)"
                                                            + @"|(\bninety\b((\s)|(-))\bnine\b)"
                                                            + @"|(\beighty\b((\s)|(-))\bone\b)" + @"|(\beighty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\beighty\b((\s)|(-))\bthree\b)" + @"|(\beighty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\beighty\b((\s)|(-))\bfive\b)" + @"|(\beighty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\beighty\b((\s)|(-))\bseven\b)" + @"|(\beighty\b((\s)|(-))\beight\b)"
                                                            + @"|(\beighty\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bseventy\b((\s)|(-))\bone\b)" + @"|(\bseventy\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bseventy\b((\s)|(-))\bthree\b)" + @"|(\bseventy\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bseventy\b((\s)|(-))\bfive\b)" + @"|(\bseventy\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bseventy\b((\s)|(-))\bseven\b)" + @"|(\bseventy\b((\s)|(-))\beight\b)"
                                                            + @"|(\bseventy\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bsixty\b((\s)|(-))\bone\b)" + @"|(\bsixty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bsixty\b((\s)|(-))\bthree\b)" + @"|(\bsixty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bsixty\b((\s)|(-))\bfive\b)" + @"|(\bsixty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bsixty\b((\s)|(-))\bseven\b)" + @"|(\bsixty\b((\s)|(-))\beight\b)"
                                                            + @"|(\bsixty\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bfifty\b((\s)|(-))\bone\b)" + @"|(\bfifty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bfifty\b((\s)|(-))\bthree\b)" + @"|(\bfifty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bfifty\b((\s)|(-))\bfive\b)" + @"|(\bfifty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bfifty\b((\s)|(-))\bseven\b)" + @"|(\bfifty\b((\s)|(-))\beight\b)"
                                                            + @"|(\bfifty\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bforty\b((\s)|(-))\bone\b)" + @"|(\bforty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bforty\b((\s)|(-))\bthree\b)" + @"|(\bforty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bforty\b((\s)|(-))\bfive\b)" + @"|(\bforty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bforty\b((\s)|(-))\bseven\b)" + @"|(\bforty\b((\s)|(-))\beight\b)"
                                                            + @"|(\bforty\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bthirty\b((\s)|(-))\bone\b)" + @"|(\bthirty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\bthirty\b((\s)|(-))\bthree\b)" + @"|(\bthirty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\bthirty\b((\s)|(-))\bfive\b)" + @"|(\bthirty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\bthirty\b((\s)|(-))\bseven\b)" + @"|(\bthirty\b((\s)|(-))\beight\b)"
                                                            + @"|(\bthirty\b((\s)|(-))\bnine\b)|(\btwenty\b((\s)|(-))\bone\b)" + @"|(\btwenty\b((\s)|(-))\btwo\b)"
                                                            + @"|(\btwenty\b((\s)|(-))\bthree\b)" + @"|(\btwenty\b((\s)|(-))\bfour\b)"
                                                            + @"|(\btwenty\b((\s)|(-))\bfive\b)" + @"|(\btwenty\b((\s)|(-))\bsix\b)"
                                                            + @"|(\btwenty\b((\s)|(-))\bseven\b)" + @"|(\btwenty\b((\s)|(-))\beight\b)"
                                                            + @"|(\btwenty\b((\s)|(-))\bnine\b)"
                                                            + @"|(\bzero\b)" + @"|(\bone\b)" + @"|(\btwo\b)" + @"|(\bthree\b)"
                                                            + @"|(\bfour\b)" + @"|(\bfive\b)" + @"|(\bsix\b)" + @"|(\bseven\b)"
                                                            + @"|(\beight\b)" + @"|(\bnine\b)" + @"|(\bten\b)" + @"|(\beleven\b)"
                                                            + @"|(\btwelve\b)" + @"|(\bthirteen\b)" + @"|(\bfourteen\b)" + @"|(\bfifteen\b)"
                                                            + @"|(\bsixteen\b)" + @"|(\bseventeen\b)" + @"|(\beighteen\b)" + @"|(\bnineteen\b)"

                                                            + @"|(\bninety\b)" + @"|(\beighty\b)" + @"|(\bseventy\b)" + @"|(\bsixty\b)"
                                                            + @"|(\bfifty\b)" + @"|(\bforty\b)" + @"|(\bthirty\b)" + @"|(\btwenty\b)"

                                                            + @"|(\bnill\b)" + @"|(\bnull\b)" + @"|(\bnil\b))", RegexOptions.IgnoreCase);
    }
}
