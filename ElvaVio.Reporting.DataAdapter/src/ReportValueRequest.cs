using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A request for report values (see <see cref="DataAdapter.GetValues"/>): the values of every combination of one
    /// coordinate of each axis, and of each single coordinate, each completed by the defaults.
    /// </summary>
    public class ReportValueRequest : Request
    {
        private readonly List<ReportAxis> axes = new List<ReportAxis>();
        private readonly List<ReportCoordinate> singleCoordinates = new List<ReportCoordinate>();
        private readonly List<ReportElementIdentity> globalDefaults = new List<ReportElementIdentity>();
        private readonly List<ReportElementIdentity> filters = new List<ReportElementIdentity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportValueRequest"/> class with a new correlation id.
        /// </summary>
        public ReportValueRequest()
            : this(Guid.NewGuid(), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportValueRequest"/> class.
        /// </summary>
        /// <param name="correlationId">The id that ties the request to its report.</param>
        /// <param name="name">The name of the request in logs, such as the sheet name.</param>
        public ReportValueRequest(Guid correlationId, string name)
        {
            this.RequestProperties = new RequestProperties(correlationId, name);
        }

        public RequestProperties RequestProperties { get; }

        /// <summary>
        /// Gets or sets a value indicating whether zero values are returned too.
        /// </summary>
        public bool IncludeZeroResults { get; set; }

        public IEnumerable<ReportAxis> Axes => this.axes.AsReadOnly();

        public IEnumerable<ReportCoordinate> SingleCoordinates => this.singleCoordinates.AsReadOnly();

        /// <summary>
        /// Gets the elements used for every value whose criteria have no element of their type.
        /// </summary>
        public IEnumerable<ReportElementIdentity> GlobalDefaults => this.globalDefaults.AsReadOnly();

        /// <summary>
        /// Gets the elements used for every value in place of any element of their type.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Filters => this.filters.AsReadOnly();

        /// <summary>
        /// Gets the element types of the defaults, each once.
        /// </summary>
        public IEnumerable<ReportElementType> DefaultTypes => this.globalDefaults.Select(d => d.ElementType).Distinct().ToList();

        /// <summary>
        /// Adds an empty axis.
        /// </summary>
        public ReportAxis AddAxis()
        {
            var axis = new ReportAxis();
            this.axes.Add(axis);
            return axis;
        }

        /// <summary>
        /// Adds an axis with the specified coordinates.
        /// </summary>
        public ReportAxis AddAxis(params ReportCoordinate[] coordinates)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException(nameof(coordinates));
            }

            var axis = this.AddAxis();
            foreach (var coordinate in coordinates)
            {
                axis.AddCoordinate(coordinate);
            }

            return axis;
        }

        /// <summary>
        /// Adds a coordinate whose value is requested on its own, without axes.
        /// </summary>
        public ReportCoordinate AddSingleCoordinate(ReportElementCriteria criteria)
        {
            var coordinate = new ReportCoordinate(criteria);
            this.singleCoordinates.Add(coordinate);
            return coordinate;
        }

        /// <summary>
        /// Adds a default element; an identity already added is ignored.
        /// </summary>
        public void AddDefault(ReportElementIdentity identity)
        {
            this.AddDefault(identity, false);
        }

        /// <summary>
        /// Adds a default element, or with <paramref name="isFilter"/> an element that replaces those of its type.
        /// An identity already added is ignored.
        /// </summary>
        public void AddDefault(ReportElementIdentity identity, bool isFilter)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            var list = isFilter ? this.filters : this.globalDefaults;
            if (!list.Contains(identity))
            {
                list.Add(identity);
            }
        }

        /// <summary>
        /// Sets the element types whose elements the user can't choose (see <see cref="ReportElementType.IsRestricted"/>).
        /// </summary>
        public void SetRestrictedTypes(IEnumerable<ReportElementType> restrictedTypes)
        {
            this.RequestProperties.SetRestrictedTypes(restrictedTypes);
        }
    }
}
