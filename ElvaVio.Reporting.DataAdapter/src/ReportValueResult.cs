using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The values and messages returned for a <see cref="ReportValueRequest"/>; built by
    /// <see cref="ReportValueResultBuilder"/>.
    /// </summary>
    public sealed class ReportValueResult
    {
        private readonly ReportValueCollection values = new ReportValueCollection();
        private readonly List<ResultMessage> messages = new List<ResultMessage>();

        internal ReportValueResult(RequestProperties requestProperties)
        {
            this.RequestProperties = requestProperties ?? throw new ArgumentNullException(nameof(requestProperties));
        }

        public RequestProperties RequestProperties { get; }

        /// <summary>
        /// Gets a value indicating whether the request was carried out; false once the request has failed.
        /// </summary>
        public bool Success { get; private set; } = true;

        /// <summary>
        /// Gets a value indicating whether any message is an error.
        /// </summary>
        public bool HasErrors => this.messages.Any(m => m.MessageType == ResultMessageType.Error);

        public IEnumerable<ResultMessage> Messages => this.messages.AsReadOnly();

        public IEnumerable<ReportValue> Values => this.values;

        /// <summary>
        /// Gets the value for the specified criteria, or null if the result has none.
        /// </summary>
        public ReportValue GetValue(ReportElementCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            this.values.TryGetValue(criteria, out ReportValue value);
            return value;
        }

        /// <summary>
        /// Joins the values and messages of several results for the same report. The result has the request
        /// properties of the first and fails if any of them failed; null when there are no results.
        /// </summary>
        public static ReportValueResult Combine(IEnumerable<ReportValueResult> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            ReportValueResult combined = null;
            foreach (var result in results.Where(r => r != null))
            {
                if (combined == null)
                {
                    combined = new ReportValueResult(result.RequestProperties);
                }

                foreach (var value in result.values)
                {
                    // A value already given by an earlier result is kept.
                    if (!combined.values.Contains(value.CorrelationId))
                    {
                        combined.values.Add(value);
                    }
                }

                combined.messages.AddRange(result.messages);
                combined.Success &= result.Success;
            }

            return combined;
        }

        internal void Add(ReportValue value)
        {
            this.values.Add(value);
        }

        internal void AddMessage(ResultMessage message)
        {
            this.messages.Add(message);
        }

        internal void SetFailed()
        {
            this.Success = false;
        }
    }
}
