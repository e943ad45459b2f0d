/*
 * Backs the general document properties. The report date is kept within a start/end range given at
 * construction. Other options are stored on the definition, and a level-currency setting comes
 * from the definition's adapter settings for one adapter id. The constructor checks its arguments
 * before storing anything, so a built instance has a definition, a range of at least one calendar
 * day, and a report date that starts inside that range. Later edits are clamped instead of
 * throwing.
 */
using System;
using System.Globalization;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesGeneralViewModel
    {
        private readonly ReportDocumentDefinition definition;
        private readonly IReportSettings reportSettings;
        public DateTime ReportDate
        {
            get => this.definition.ReportDate;
            set
            {
                // Clamps by calendar day: a value past EndDate's day becomes EndDate.Date, at
                // midnight with its time dropped, and one before StartDate's day becomes
                // StartDate.Date. A value inside the range keeps its time of day.
                var correctedDateTime = value;
                if(value.Date > this.EndDate.Date)
                {
                    correctedDateTime = this.EndDate.Date;
                }
                else if(value.Date < this.StartDate.Date)
                {
                    correctedDateTime = this.StartDate.Date;
                }
                this.definition.ReportDate = correctedDateTime;
            }
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public bool MakeNewTimeElementsRelative
        {
            get => this.definition.Options.AreDatesRelativeByDefault;
            set => this.definition.Options.AreDatesRelativeByDefault = value;
        }

        public bool UseLevelCurrency
        {
            // reportSettings can be null, as set in the constructor; then this option reads false
            // and writes are dropped.
            get => this.reportSettings?.UseLevelCurrency ?? false;
            set
            {
                if (this.reportSettings != null)
                {
                    this.reportSettings.UseLevelCurrency = value;
                }
            }
        }

        public bool ClearDataOnSave
        {
            get => this.definition.Options.ClearDataOnSave;
            set => this.definition.Options.ClearDataOnSave = value;
        }

        public bool GroupsSupported { get; }

        public bool UpdateReportGroupsOnRefresh
        {
            get => this.definition.Options.UpdateReportGroupsOnRefresh;
            set => this.definition.Options.UpdateReportGroupsOnRefresh = value;
        }

        public string OrganizationHierarchyTypeName { get; }

        public DocumentPropertiesGeneralViewModel (
            ReportDocumentDefinition definition,
            HierarchyResult hierarchyResult,
            DateTime startDate,
            DateTime endDate,
            int adapterId,
            bool groupsSupported)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));

            if (hierarchyResult == null)
            {
                throw new ArgumentNullException(nameof(hierarchyResult));
            }

            // Comparing dates only means the end must fall on a later calendar day, not merely at
            // a later time.
            if(startDate.Date >= endDate.Date)
            {
                throw new ArgumentException($"{nameof(endDate)} must be later than {nameof(startDate)}");
            }

            // This check compares full date-times, including the time of day, unlike the
            // ReportDate setter, which compares days.
            if (this.definition.ReportDate > endDate || this.definition.ReportDate < startDate)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(definition),
                    definition.ReportDate,
                    string.Format(CultureInfo.InvariantCulture, "The ReportDocumentDefinition.ReportDate must be between {0} and {1}", nameof(startDate), nameof(endDate)));
            }

            OrganizationHierarchyTypeName = hierarchyResult.OrganizationHierarchyElementType.Name;

            this.StartDate = startDate;
            this.EndDate = endDate;
            // This is null when GetAdapterSettings yields null for this adapter id.
            this.reportSettings = this.definition.ReportSettings.GetAdapterSettings(adapterId)?.ReportSettings;
            this.GroupsSupported = groupsSupported;
        }
    }
}
