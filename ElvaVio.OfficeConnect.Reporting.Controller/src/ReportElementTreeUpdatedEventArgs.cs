using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Carries whether the updated element tree is definitive or only cached.
    /// </summary>
    public class ReportElementTreeUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Specifies if the tree is a result of an asynchronous callout or a cached result at
        /// session initialization.
        /// </summary>
        public bool IsDefinitiveResult { get; }

        /// <summary>
        /// Creates a new <see cref="ReportElementTreeUpdatedEventArgs" /> instance.
        /// </summary>
        /// <param name="isDefinitiveResult">Whether the result is a result of an asynchronous
        /// callout or a cached result at session initialization.</param>
        public ReportElementTreeUpdatedEventArgs(bool isDefinitiveResult)
        {
            this.IsDefinitiveResult = isDefinitiveResult;
        }
    }
}
