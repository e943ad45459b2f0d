/*
 * Holds one decimal report result tied to the correlation id of the request that produced it, with
 * IsValid false when the criteria were invalid. ReportValueCollection keys these values by
 * correlation id, so a result can be matched back to its request criteria.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    public sealed class ReportValue
    {
        /// <summary>
        /// With null criteria, criteria?.CorrelationId is null, so the chained constructor throws
        /// ArgumentNullException first. The check here therefore only fires for criteria with no
        /// element identities.
        /// </summary>
        internal ReportValue(Decimal value, ReportElementCriteria criteria) :
            this(value, criteria?.CorrelationId)
        {
            if (criteria == null || !criteria.ElementIdentities.Any())
            {
                throw new ArgumentException("Value must be non-null and contain at least one element.", nameof(criteria));
            }
        }

        internal ReportValue(Decimal value, Nullable<long> correlationId)
        {
            if (!correlationId.HasValue)
            {
                throw new ArgumentNullException(nameof(correlationId));
            }

            this.Value = value;
            this.CorrelationId = correlationId.Value;
            this.IsValid = true;
        }

        /// <summary>
        /// Nullable backing field. Value reads 0 when it is unset, and HasValue tells the two cases
        /// apart.
        /// </summary>
        private Nullable<Decimal> value;
        public Decimal Value
        {
            get => this.value.GetValueOrDefault();
            private set
            {
                this.value = value;
            }
        }

        public long CorrelationId { get; }

        public bool HasValue => this.value.HasValue;

        public bool IsValid { get; private set; }

        /// <summary>
        /// Builds a zero value marked invalid, carrying the same correlation id so it still matches
        /// its request.
        /// </summary>
        internal static ReportValue GetValueForInvalidCriteria(ReportElementCriteria criteria)
        {
            if (criteria == null || !criteria.ElementIdentities.Any())
            {
                throw new ArgumentException("Value must be non-null and contain at least one element.", nameof(criteria));
            }

            return GetValueForInvalidCriteria(criteria.CorrelationId);
        }

        internal static ReportValue GetValueForInvalidCriteria(long correlationId)
        {
            // The initializer runs after the constructor has set IsValid to true, and overrides
            // it.
            return new ReportValue(value: Decimal.Zero, correlationId: correlationId)
            {
                IsValid = false
            };
        }
    }

    /// <summary>
    /// Adding two values with the same correlation id throws ArgumentException from
    /// KeyedCollection.
    /// </summary>
    internal class ReportValueCollection : KeyedCollection<long, ReportValue>
    {
        protected override long GetKeyForItem(ReportValue item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.CorrelationId;
        }

        /// <summary>
        /// Try to get the <see cref="ReportValue"/> for the correlation of criteria.
        /// </summary>
        /// <param name="criteria">The <see cref="ReportElementCriteria"/> that was requested</param>
        /// <param name="value">The <see cref="ReportValue"/> that was returned</param>
        /// <returns>True if found, false otherwise</returns>
        public bool TryGetValue(ReportElementCriteria criteria, out ReportValue value)
        {
            return this.TryGetValue(criteria.CorrelationId, out value);
        }

        /// <summary>
        /// KeyedCollection creates its Dictionary only on the first add, so before any item it is
        /// null. The Count check avoids reading it then.
        /// </summary>
        public bool TryGetValue(long correlationId, out ReportValue value)
        {
            if (this.Count == 0)
            {
                value = null;
                return false;
            }

            return base.Dictionary.TryGetValue(correlationId, out value);
        }
    }
}
