/*
 * Looks up a content section in a sequence by its RecId.
 */
using Jalvono.MAX.Common.Data.DocumentContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvono.MAX.Crossfire.Data
{
    public static class ContenSectionEnumerableExtensions
    {
        public static ContentSection GetSectionById(this IEnumerable<ContentSection> sections, Guid sectionId)
        {
            // If several sections share the RecId, the first one wins; no match or an empty
            // sequence returns default, and a null sequence throws ArgumentNullException.
            return sections.Where(y => y.RecId == sectionId).FirstOrDefault();
        }
    }
}
