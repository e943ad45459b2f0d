/*
 * Removes report-part content at one sheet location and can put it back. Execution does nothing
 * when the sheet has no ReportSheetDefinition or the part has no content. Otherwise it deep-clones
 * the content, removes the part and sets WasPartRemoved. Revert re-adds that clone, creating the
 * definition first if it is gone, and does nothing when nothing was removed.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class RemoveReportPartContentAction : ReversibleAction
    {
        /// <summary>
        /// Snapshot of the removed content. It stays null when execution found nothing to remove,
        /// which makes revert a no-op.
        /// </summary>
        private IReportPartContent originalContent;

        /// <summary>
        /// Lets callers tell a real removal from a skipped one, since both paths return Success.
        /// </summary>
        public bool WasPartRemoved { get; private set; }

        public Sheet Sheet { get; }
        public Location Location { get; }

        public RemoveReportPartContentAction(Sheet sheet, Location location)
        {
            this.Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.Location = location ?? throw new ArgumentNullException(nameof(location));
        }

        protected override ActionResult ExecuteInternal()
        {
            var reportSheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition == null)
            {
                return ActionResult.Success;
            }

            var part = reportSheetDefinition.GetPart(Location);
            if (part?.Content == null)
            {
                return ActionResult.Success;
            }
            // Cloned before RemovePart, so the restored content does not depend on the removed
            // part object.
            originalContent = part.Content.DeepClone();

            reportSheetDefinition.RemovePart(Location);

            WasPartRemoved = true;

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            if (originalContent == null)
            {
                return ActionResult.Success;
            }

            var reportSheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
            // The definition may have been removed after this action ran, so it is recreated to
            // hold the restored part.
            if (reportSheetDefinition == null)
            {
                reportSheetDefinition = new ReportSheetDefinition();
                Sheet.AddDefinition(reportSheetDefinition);
            }
            reportSheetDefinition.AddPart(Location, originalContent);

            return ActionResult.Success;
        }
    }
}
