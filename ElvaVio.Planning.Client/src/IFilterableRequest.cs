using System.Collections.Generic;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// A report or sheet request that have a filter. A special feature of a filter is that in a limited subset of reports, this is the only location
    /// where element rollups may be applied.
    /// </summary>
    public interface IFilterableRequest
    {
        /// <summary>
        /// A read-only set of element ids that are referenced by the filter.
        /// </summary>
        IEnumerable<string> FilteredIds { get; }

        /// <summary>
        /// Applies a filter to this report, which returns information of elements that describe the rows, columns or cell values.
        /// A rollup may be specified in the element id.
        /// </summary>
        /// <param name="id"> id to filter. May include a rollup id.
        /// </param>
        void ApplyFilter(string id);

        /// <summary>
        /// Applies a filter to this report, with a set of element ids to restrict the returned values. A rollup may be specified in the element id.
        /// </summary>
        /// <param name="ids"> set of element ids to filter. May include one or more rollup ids.
        /// </param>
        void ApplyFilter(IEnumerable<string> ids);

    }
}
