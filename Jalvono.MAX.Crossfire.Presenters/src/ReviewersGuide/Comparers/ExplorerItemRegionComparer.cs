using System.Collections.Generic;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide.Comparers
{
    /// <summary>
    /// Treats two explorer items as the same when they point at the same region, so the results of
    /// separate filter passes can be joined.
    /// </summary>
    public class ExplorerItemRegionComparer : IEqualityComparer<IExplorerItem>
    {
        public bool Equals(IExplorerItem x, IExplorerItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            return Equals(x.RegionKey, y.RegionKey);
        }

        public int GetHashCode(IExplorerItem obj)
        {
            return obj?.RegionKey?.GetHashCode() ?? 0;
        }
    }
}
