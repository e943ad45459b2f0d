/*
 * Declares a nugget folio cache subtype with no members of its own, and a thin enumerable wrapper
 * over a sequence of caches.
 */
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

using Jalvono.MAX.Client.DocumentInterface.Data;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Data
{
    public class NuggetFolioCacheFromCalendarBuilder : NuggetFolioCache
    {
    }

    public class NuggetFolioCacheCollection : IEnumerable<NuggetFolioCache>
    {
        private readonly IEnumerable<NuggetFolioCache> elementsNuggetFolioCaches;

        public NuggetFolioCacheCollection(IEnumerable<NuggetFolioCache> elementsNuggetFolioCaches)
        {
            // Keeps the given sequence itself rather than a copy, so each enumeration re-reads the
            // source and sees its current contents.
            this.elementsNuggetFolioCaches = elementsNuggetFolioCaches;
        }

        public IEnumerator<NuggetFolioCache> GetEnumerator()
        {
            return elementsNuggetFolioCaches.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
