/*
 * Writes report-part content into one location of a sheet's report definition and can undo that
 * write. ExecuteInternal creates the sheet's ReportSheetDefinition when it is absent and snapshots
 * any existing content at the location as a deep clone. It then stores either the new content or a
 * merge of the old and new content. RevertInternal uses the flag and snapshot recorded during
 * execution to do one of three things: remove the definition it created, restore the snapshot, or
 * remove the part.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class InsertReportPartContentAction : ReversibleAction
    {
        private readonly IReportPartContent content;
        /// <summary>
        /// When true and content already exists at the location, execution stores the result of
        /// TryMergeReportPartContent instead of the new content.
        /// </summary>
        private readonly bool tryMergeContent;

        /// <summary>
        /// Deep clone taken before the write, so later edits to the live part cannot change what
        /// revert restores. It is null when the location held no content.
        /// </summary>
        private IReportPartContent originalReportPartContent;
        /// <summary>
        /// Set only when execution added the definition. Revert then removes the whole definition
        /// instead of a single part.
        /// </summary>
        private bool createdSheetDefinition;

        public Sheet Sheet { get; }
        public Location Location { get; }

        public InsertReportPartContentAction(IReportPartContent content, Sheet sheet, Location location)
            : this(content, sheet, location, false)
        {
        }

        public InsertReportPartContentAction(IReportPartContent content, Sheet sheet, Location location, bool tryMergeContent)
        {
            this.content = content ?? throw new ArgumentNullException(nameof(content));
            this.Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.Location = location ?? throw new ArgumentNullException(nameof(location));
            this.tryMergeContent = tryMergeContent;
        }

        protected override ActionResult ExecuteInternal()
        {
            var reportSheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition == null)
            {
                reportSheetDefinition = new ReportSheetDefinition();
                Sheet.AddDefinition(reportSheetDefinition);
                createdSheetDefinition = true;
            }

            // Must run before AddPart below, otherwise the snapshot would capture the new content.
            originalReportPartContent = reportSheetDefinition.GetPart(Location)?.Content?.DeepClone();
            if (originalReportPartContent != null && tryMergeContent)
            {
                reportSheetDefinition.AddPart(Location, TryMergeReportPartContent(originalReportPartContent, content));
            }
            else
            {
                reportSheetDefinition.AddPart(Location, content);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Merge hook. The base version ignores the original and returns the new content, so
        /// merging only has an effect in a derived class.
        /// </summary>
        protected virtual IReportPartContent TryMergeReportPartContent(IReportPartContent originalReportPartContent, IReportPartContent newReportPartContent)
        {
            return newReportPartContent;
        }

        protected override ActionResult RevertInternal()
        {
            if (createdSheetDefinition)
            {
                Sheet.RemoveDefinition<ReportSheetDefinition>();
            }
            else
            {
                var reportSheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
                // A null snapshot means the location was empty before execution, so undo deletes
                // the part instead of restoring one.
                if (originalReportPartContent != null)
                {
                    reportSheetDefinition.AddPart(Location, originalReportPartContent);
                    // Cleared after restoring, so the next execution takes a fresh snapshot.
                    originalReportPartContent = null;
                }
                else
                {
                    reportSheetDefinition.RemovePart(Location);
                }
            }

            return ActionResult.Success;
        }
    }
}
