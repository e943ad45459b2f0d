using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public class SheetChangedEventArgs : EventArgs
    {
        public Sheet Sheet { get; }

        public Document Document { get; }

        /// <summary>
        /// True unless the three-argument constructor passes false.
        /// </summary>
        public bool ReportingIntersectionsChanged { get; }

        public SheetChangedEventArgs(Sheet sheet, Document document)
            : this(sheet, document, true)
        {
        }

        public SheetChangedEventArgs(Sheet sheet, Document document, bool reportingIntersectionsChanged)
        {
            this.Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
            this.ReportingIntersectionsChanged = reportingIntersectionsChanged;
        }
    }
}
