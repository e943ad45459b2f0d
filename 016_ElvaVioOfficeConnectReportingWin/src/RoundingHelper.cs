using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    internal static class RoundingHelper
    {
        /// <summary>
        /// Maps each rounding level to its display label for option lists.
        /// </summary>
        internal static Dictionary<Rounding, string> GetRoundingListForOptions()
        {
            // A new dictionary is built on every call, so callers may change it without affecting
            // one another.
            return new Dictionary<Rounding, string>
           {
               { Rounding.Exact, Strings.Ones },
               { Rounding.Hundreds, Strings.Hundreds},
               { Rounding.Thousand, Strings.Thousands },
               { Rounding.TenThousand, Strings.TenThousands },
               { Rounding.HundredThousand, Strings.HundredThousands },
               { Rounding.Million, Strings.Millions },
               { Rounding.TenMillion, Strings.TenMillions },
               {Rounding.HundredMillion, Strings.HundredMillions },
               { Rounding.Billion, Strings.Billions },
           };
        }
    }
}
