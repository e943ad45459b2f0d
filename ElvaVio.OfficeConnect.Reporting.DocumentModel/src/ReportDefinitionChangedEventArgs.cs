/*
 * Packages a change to a sheet's report definition for event handlers, adding a change kind and
 * optional affected locations to the sheet and document held by the base arguments; the
 * constructors chain, so the kind falls back to Unspecified when none is given.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class ReportDefinitionChangedEventArgs : SheetChangedEventArgs
    {
        public ReportDefinitionChangeType ChangeType { get; }

        /// <summary>
        /// Stays null unless the four-argument constructor supplies it, so handlers must allow for
        /// a missing value.
        /// </summary>
        public IEnumerable<Location> Locations { get; }

        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document)
            : this(sheet, document, ReportDefinitionChangeType.Unspecified)
        {
        }

        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document, ReportDefinitionChangeType changeType)
            : base(sheet, document)
        {
            ChangeType = changeType;
        }

        public ReportDefinitionChangedEventArgs(Sheet sheet, Document document, ReportDefinitionChangeType changeType, IEnumerable<Location> locations)
            : this(sheet, document, changeType)
        {
            Locations = locations;
        }
    }
}
