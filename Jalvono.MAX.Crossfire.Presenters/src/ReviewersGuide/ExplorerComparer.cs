using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide
{
    /// <summary>
    /// Orders explorer items as they stand in the document: by sort index (items without one come
    /// last), then by label.
    /// </summary>
    public class ExplorerComparer : IComparer<IExplorerItem>
    {
        public int Compare(IExplorerItem x, IExplorerItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int result = (x.SortIndex ?? int.MaxValue).CompareTo(y.SortIndex ?? int.MaxValue);
            if (result != 0)
            {
                return result;
            }

            return string.Compare(x.Label, y.Label, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
