/*
 * Builds the rounding choices offered in options, pairing each Rounding value with its localized
 * display text.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    internal static class RoundingHelper
    {
        /// <summary>
        /// Returns a new dictionary on every call, so a caller can change its copy without
        /// affecting anyone else. It holds nine entries, from Ones to Billions.
        /// </summary>
        internal static Dictionary<Rounding, string> GetRoundingListForOptions()
        {
            return new Dictionary<Rounding, string>
           {
               { Rounding.Ones, Strings.Ones },
               { Rounding.Hundreds, Strings.Hundreds},
               { Rounding.Thousands, Strings.Thousands },
               { Rounding.TenThousands, Strings.TenThousands },
               { Rounding.HundredThousands, Strings.HundredThousands },
               { Rounding.Millions, Strings.Millions },
               { Rounding.TenMillions, Strings.TenMillions },
               {Rounding.HundredMillions, Strings.HundredMillions },
               { Rounding.Billions, Strings.Billions },
           };
        }
    }
}
