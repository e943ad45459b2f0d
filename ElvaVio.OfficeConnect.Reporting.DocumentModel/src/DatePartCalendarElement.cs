using System;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This object represents a date part ID included in a relative calendar element path, such as "0|1|-2" in the path
    /// "/2015/H1/1/1/1/1"
    /// </summary>
    public class DatePartCalendarElement : ReportCalendarElement
    {
        /// <summary>
        /// Kept typed as the date part identity so Ordinal, Offset and IsRelative can be read
        /// without casting the base Id.
        /// </summary>
        private DatePartCalendarElementIdentity identity;

        /// <summary>
        /// Null when built from a duration type only; then labels come from the base class.
        /// </summary>
        private ReportCalendarElement basisElement;

        /// <summary>
        /// Returns whether this identity element is relative to another calendar element's path by offset or just an ordinal.
        /// </summary>
        /// <value><c>true</c> if this instance is relative;otherwise, <c>false</c>.</value>
        public bool IsRelative => identity.IsRelative;

        /// <summary>
        /// Gets the ordinal.
        /// </summary>
        /// <value>The ordinal.</value>
        public int Ordinal => identity.Ordinal;

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>The offset.</value>
        public int Offset => identity.Offset;

        /// <summary>
        /// Creates a new instance of <see cref="DatePartCalendarElement"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="durationType"></param>
        public DatePartCalendarElement(DatePartCalendarElementIdentity id, string name, CalendarDurationType durationType) : base(id, name, string.Empty, DateTime.MinValue, DateTime.MinValue, durationType)
        {
            identity = id;
        }

        /// <summary>
        /// Creates a new instance of <see cref="DatePartCalendarElement"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="element"></param>
        public DatePartCalendarElement(DatePartCalendarElementIdentity id, string name, ReportCalendarElement element) : base(id, name, string.Empty, element?.StartDate ?? DateTime.MinValue, element?.EndDate ?? DateTime.MinValue, element?.DurationType)
        {
            identity = id;
            basisElement = element;
        }

        /// <summary>
        /// Gets the label value.
        /// </summary>
        /// <param name="labelId">The label id.</param>
        /// <returns>System.String.</returns>
        public override string GetLabelValue(int labelId)
        {
            // Labels come from the resolved basis element when there is one, otherwise from the
            // base element.
            return basisElement?.GetLabelValue(labelId) ?? base.GetLabelValue(labelId);
        }
    }
}
