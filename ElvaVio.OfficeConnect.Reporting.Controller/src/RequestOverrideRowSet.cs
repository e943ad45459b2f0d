/*
 * Groups override rows that share one identity set: each row's coordinate properties plus the
 * union of their element types.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class RequestOverrideRowSet
    {
        public Collection<CoordinateProperties> Coordinates { get; } = new Collection<CoordinateProperties>();

        public HashSet<ReportElementType> Types { get; } = new HashSet<ReportElementType>();
    }
}
