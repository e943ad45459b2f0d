using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The element types of one <see cref="RequiredElementTypeSetInfo"/> found in an element result.
    /// </summary>
    public class RequiredElementTypeSet
    {
        private readonly HashSet<ReportElementType> types = new HashSet<ReportElementType>();

        internal RequiredElementTypeSet(RequiredElementTypeSetInfo info)
        {
            this.Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        public RequiredElementTypeSetInfo Info { get; }

        public Guid Key => this.Info.Key;

        public string ErrorMessage => this.Info.ErrorMessage;

        public IEnumerable<ReportElementType> Types => this.types;

        internal void AddType(ReportElementType type)
        {
            this.types.Add(type);
        }

        /// <summary>
        /// Determines whether the criteria hold an element of at least one type of the set.
        /// </summary>
        public bool HasMatch(ReportElementCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            return criteria.ElementTypes.Any(this.types.Contains);
        }
    }
}
