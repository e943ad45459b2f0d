using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// An axis of a <see cref="ReportValueRequest"/>, such as the rows of a sheet. A value is requested for each
    /// combination of one coordinate of every axis.
    /// </summary>
    public class ReportAxis
    {
        private readonly List<ReportCoordinate> coordinates = new List<ReportCoordinate>();

        internal ReportAxis()
        {
        }

        /// <summary>
        /// Gets the coordinates in the order they were added.
        /// </summary>
        public IEnumerable<ReportCoordinate> Coordinates => this.coordinates.AsReadOnly();

        /// <summary>
        /// Adds a coordinate with the specified criteria.
        /// </summary>
        public ReportCoordinate AddCoordinate(ReportElementCriteria criteria)
        {
            var coordinate = new ReportCoordinate(criteria);
            this.coordinates.Add(coordinate);
            return coordinate;
        }

        /// <summary>
        /// Adds the specified coordinate.
        /// </summary>
        public void AddCoordinate(ReportCoordinate coordinate)
        {
            this.coordinates.Add(coordinate ?? throw new ArgumentNullException(nameof(coordinate)));
        }
    }
}
