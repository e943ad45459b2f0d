/*
 * Pairs a cell address with its CellResult and a currency code; the two-argument constructor
 * leaves CurrencyCode null for the caller to set.
 */
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    public class DisplayCacheItem
    {
        public CellAddress MyCellAddress;
        public CellResult MyCellResult;
        public string CurrencyCode;

        public DisplayCacheItem()
        {
        }

        public DisplayCacheItem(CellAddress cellAddress, CellResult cellResult)
        {
            MyCellAddress = cellAddress;
            MyCellResult = cellResult;
        }
    }
}
