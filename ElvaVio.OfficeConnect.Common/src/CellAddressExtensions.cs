using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Common
{
    public static class CellAddressExtensions
    {
        /// <summary>
        /// Tells whether the addresses, taken in sheet order, form one unbroken run of rows or of
        /// columns, for example rows 3, 4 and 5 but not rows 3 and 5. Fewer than two addresses
        /// always form a run.
        /// </summary>
        public static bool AreContiguous(this IEnumerable<CellAddress> addresses)
        {
            if (addresses == null)
                throw new ArgumentNullException(nameof(addresses));

            List<CellAddress> sorted = addresses.OrderBy(a => a).ToList();
            for (int i = 1; i < sorted.Count; i++)
            {
                if (!sorted[i - 1].IsContiguous(sorted[i]))
                    return false;
            }

            return true;
        }
    }
}
