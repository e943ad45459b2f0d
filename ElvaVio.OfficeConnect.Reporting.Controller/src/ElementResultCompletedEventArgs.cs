using ElvaVio.Reporting.DataAdapter;

using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Reports the outcome of retrieving report elements for a data instance, including failures
    /// raised on other threads.
    /// </summary>
    public class ElementResultCompletedEventArgs : DataInstanceEventArgs
    {
        /// <summary>
        /// Whether the reporting connection operation completed successfully.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Whether the result of the operation has changes compared to what was previously
        /// retrieved for the current data instance.
        /// </summary>
        public bool HasChanges { get; }

        /// <summary>
        /// Whether this result constitutes the definitive result for the report connection process. If
        /// unsuccessful, this property will be false. This property can also be false if there is no result
        /// or the report element result is a cached result instead of a definitive result.
        /// </summary>
        public bool IsDefinitiveResult { get; }

        /// <summary>
        /// Specifies the element result data being returned. If unsuccessful or no result is available,
        /// this property will be null.
        /// </summary>
        public ReportElementResult Result { get; }

        /// <summary>
        /// Surfaces any exception alongside the event args. This provides an outlet for exceptions which
        /// can't be thrown because they happen on separate threads.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Creates a new <see cref="ElementResultCompletedEventArgs"/> instance.
        /// </summary>
        /// <param name="hasChanges">whether the result includes new or modified data model objects.</param>
        /// <param name="isDefinitiveResult"><c>True</c>indicates that the report element result was
        /// an asynchronous result; otherwise, <c>false</c>.</param>
        /// <param name="dataInstance">The data instance for this event.</param>
        /// <param name="result">The result of the report elements.</param>
        /// <param name="success">indicates whether the query was successful.</param>
        /// <param name="exception">The exception, if any arose waiting for data.</param>
        public ElementResultCompletedEventArgs(
            bool hasChanges, bool isDefinitiveResult, DataInstance dataInstance,
            ReportElementResult result, bool success, Exception exception) : base(dataInstance)
        {
            this.HasChanges = hasChanges;
            this.IsDefinitiveResult = isDefinitiveResult;
            this.Result = result;
            this.Success = success;
            this.Exception = exception;
        }
    }
}
