using System;
using ElvaVio.Common;
using IO = ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// PlanningCalendarElement represents a single element in a planning calendar. It's the building block to form a calendar tree.
    /// </summary>
	public class PlanningCalendarElement: ReportCalendarElement
	{
        /// <summary>
        /// Initializes the PlanningCalendarElement instance
        /// </summary>
        /// <param name="id">The unique identifier </param>
        /// <param name="name">Element name to be displayed in reports</param>
        /// <param name="description">Element description.</param>
        /// <param name="startDate">Date (UTC) when this element time period begins</param>
        /// <param name="endDate">Date (UTC) when this element time period ends. Note that this date is inclusive, 
        /// so if endDate  and startDate are the same, items in this container are only for one day</param>
        /// <param name="durationType">Duration type of the element</param>
	    public PlanningCalendarElement(CalendarElementIdentity id, string name, string description, DateTime startDate,
	                                    DateTime endDate, CalendarDurationType durationType)
	        : base(id, name, description, startDate, endDate, durationType)
	    {
	    }

	    /// <summary>
        /// Gets label value when it is mapped to OutputFieldKey value.
        /// </summary>
        /// <param name="labelId">Label ID</param>
        /// <returns>The label value</returns>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                // Dates use ToShortDateString, which follows the current thread culture.
                case (int)LabelId.Name:
                    return Name;

                case (int)LabelId.StartDate:
                    return StartDate.ToShortDateString();

                case (int)LabelId.EndDate:
                    return EndDate.ToShortDateString();

                // Other label ids are handled by the base class.
                default:
                    return base.GetLabelValue(labelId);
            }
        }
    }
}
