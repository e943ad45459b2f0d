namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Used to pass information to the report generator that a given calendar element is relative (i.e. current, next, month before) as opposed to absolute.
    /// </summary>
    public class RelativeCalendarElement : ReportCalendarElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="RelativeCalendarElement"/> class.
        /// </summary>
        /// <param name="id">Id of the element.</param>
        /// <param name="name">Name of the element.</param>
        /// <param name="element">The calendar element to build this instance off of.</param>
        public RelativeCalendarElement(RelativeCalendarElementIdentity id, string name, ReportCalendarElement element)
            : base(id, name, string.Empty, element?.StartDate ?? DateTime.MinValue, element?.EndDate ?? DateTime.MaxValue, element?.DurationType)
        {
            // The base call has already run with fallback dates by this point, so a null element
            // is rejected only after construction has begun.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
        }
    }
}
