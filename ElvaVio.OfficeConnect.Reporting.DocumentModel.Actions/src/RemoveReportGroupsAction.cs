/*
 * Removes report groups from their sheets and raises one document-changed notification listing
 * every affected sheet. Entries without a report group are skipped, and the result is always
 * Success, even when nothing is removed.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class RemoveReportGroupsAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly IEnumerable<ReportGroupInfo> reportGroupInfos;

        public RemoveReportGroupsAction(DocumentManager documentManager, Document document, IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.reportGroupInfos = reportGroupInfos ?? throw new ArgumentNullException(nameof(reportGroupInfos));
        }

        protected override ActionResult ExecuteInternal()
        {
            // A HashSet, so a sheet that loses several groups appears only once in the
            // notification.
            var sheetsWithGroupsRemoved = new HashSet<Sheet>();
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // For a null or empty collection, nothing is removed and no notification is raised.
            if (!reportGroupInfos.IsNullOrEmpty())
            {
                foreach (var reportGroupInfo in reportGroupInfos)
                {
                    if (reportGroupInfo.HasReportGroup)
                    {
                        reportGroupInfo.SheetDefinition.RemoveGroup(
                            documentDefinition, 
                            reportGroupInfo.Sheet, 
                            reportGroupInfo.Group,
                            false);
                        sheetsWithGroupsRemoved.Add(reportGroupInfo.Sheet);
                    }
                }

                // No notification when none of the infos held a group.
                if (sheetsWithGroupsRemoved.Count > 0)
                {
                    // A single event with change type ReportGroupChanged covers every sheet
                    // collected above.
                    documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, sheetsWithGroupsRemoved, DocumentChangeType.ReportGroupChanged));
                }
            }

            return ActionResult.Success;
        }
    }
}
