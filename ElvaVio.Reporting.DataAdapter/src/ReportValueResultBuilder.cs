using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Builds the <see cref="ReportValueResult"/> of a request.
    /// </summary>
    public class ReportValueResultBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportValueResultBuilder"/> class.
        /// </summary>
        /// <param name="requestProperties">The properties of the request the result is for.</param>
        public ReportValueResultBuilder(RequestProperties requestProperties)
        {
            this.Result = new ReportValueResult(requestProperties);
        }

        /// <summary>
        /// Gets the result built so far.
        /// </summary>
        public ReportValueResult Result { get; }

        /// <summary>
        /// Adds the value for the specified criteria. A second value for equal criteria throws.
        /// </summary>
        public void AddValue(decimal value, ReportElementCriteria criteria)
        {
            this.Result.Add(new ReportValue(value, criteria));
        }

        /// <summary>
        /// Adds an invalid value for criteria that can't give a value, such as criteria that lack a required type.
        /// </summary>
        public void AddValueForInvalidCriteria(ReportElementCriteria criteria)
        {
            this.Result.Add(ReportValue.GetValueForInvalidCriteria(criteria));
        }

        public void AddMessage(ResultMessageType messageType, string message)
        {
            this.Result.AddMessage(new ResultMessage(message, messageType));
        }

        public void AddMessage(ResultMessage message)
        {
            this.Result.AddMessage(message ?? throw new ArgumentNullException(nameof(message)));
        }

        /// <summary>
        /// Marks the request as failed.
        /// </summary>
        public void SetRequestFailed()
        {
            this.Result.SetFailed();
        }
    }
}
