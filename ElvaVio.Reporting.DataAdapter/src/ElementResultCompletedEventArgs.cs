using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides data for the <see cref="IElementResult.Completed"/> event.
    /// </summary>
    public class ElementResultCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Returns a value indicating whether the retrieve operation was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets a value indicating whether the result has changed in from the last update.
        /// </summary>
        public bool HasChanges { get; }

        /// <summary>
        /// Gets a value indicating whether the result is definitive and will no longer change in the future (e.g., 
        /// previous fiscal year of past quarter).
        /// </summary>
        public bool IsDefinitiveResult { get; }

        /// <summary>
        /// Gets the latest element result, which might or might not have new data in it.
        /// </summary>
        public ReportElementResult NewResult { get; }

        /// <summary>
        /// Gets the identity notifying the result that changed.
        /// </summary>
        public Identity InstanceIdentity { get; }

        /// <summary>
        /// Gets the instance of <see cref="DataInstance"/> notifying the result that has changed.
        /// </summary>
        public DataInstance Instance { get; }

        /// <summary>
        /// Gets or sets the exception related to the result changed event.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementResultCompletedEventArgs"/> class with the specified 
        /// source element, changes flag, and element result.
        /// </summary>
        /// <param name="instanceIdentity">The identity of the instance for which to retrieve the element.</param>
        /// <param name="instance">The report instance for which the result is obtained.</param>
        /// <param name="hasChanges">Indicates whether the response has changed.</param>
        /// <param name="isDefinitiveResult">Indicates whether the response is definitive.
        /// If the response is not definitive, you'd expect another result to be available in a while; otherwise, the 
        /// report is no longer pending.</param>
        /// <param name="newResult">The new element result.</param>
        /// <param name="success">Indicates whether the retrieve operation was successful.</param>
        /// <param name="exception">The exception raised by the result completed event, if it exists.</param>
        public ElementResultCompletedEventArgs(DataInstance instance, Identity instanceIdentity, bool hasChanges, bool isDefinitiveResult, ReportElementResult newResult, bool success, Exception exception)
        {
            // Instance identity and instance are required; every other argument may be null or
            // false, including the result and the exception.
            this.InstanceIdentity = instanceIdentity ?? throw new ArgumentNullException(nameof(instanceIdentity));
            this.Instance = instance ?? throw new ArgumentNullException(nameof(instance));
            this.HasChanges = hasChanges;
            this.IsDefinitiveResult = isDefinitiveResult;
            // The new result may be unchanged from the previous one; HasChanges tells consumers
            // whether to process it again.
            this.NewResult = newResult;
            this.Success = success;
            // Exception is the only settable member, so a handler can attach or replace it after
            // the event arguments are created.
            this.Exception = exception;
        }
    }
}
