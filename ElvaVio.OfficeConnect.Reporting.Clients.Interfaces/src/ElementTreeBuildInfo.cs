/*
 * Bundles a required element result and calendar manager with a settable default report date, for
 * building an element tree.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ElementTreeBuildInfo
    {
        public ReportElementResult ElementResult { get; }

        public CalendarManager CalendarManager { get; }

        /// <summary>
        /// The constructor does not set this, so it stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime DefaultReportDate { get; set; }

        public ElementTreeBuildInfo(ReportElementResult elementResult, CalendarManager calendarManager)
        {
            ElementResult = elementResult ?? throw new ArgumentNullException(nameof(elementResult));
            CalendarManager = calendarManager ?? throw new ArgumentNullException(nameof(calendarManager));
        }
    }
}
