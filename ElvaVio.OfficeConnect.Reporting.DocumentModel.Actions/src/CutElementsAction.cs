using System;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Action class to execute removing contents in reportparts and also optionally remove reportgroups
    /// in the cut range
    /// </summary>
    public class CutElementsAction : ReversibleAction
    {
        private RemoveReportPartContentsAction removeReportPartContentAction;
        private RemoveReportGroupsAction removeReportGroupsAction;
        private bool breakGroups = false;

        /// <summary>
        /// Constructor sets values
        /// </summary>
        /// <param name="removeReportPartContentAction"></param>
        /// <param name="removeReportGroupsAction"></param>
        /// <param name="breakGroups"></param>
        public CutElementsAction(RemoveReportPartContentsAction removeReportPartContentAction, RemoveReportGroupsAction removeReportGroupsAction, bool breakGroups)
        {
            this.removeReportPartContentAction = removeReportPartContentAction ?? throw new ArgumentNullException(nameof(removeReportPartContentAction));
            this.removeReportGroupsAction = removeReportGroupsAction ?? throw new ArgumentNullException(nameof(removeReportGroupsAction));
            this.breakGroups = breakGroups;
        }

        /// <summary>
        /// Calls execute for removing contents and remove groups
        /// removeReportGroupAction to execute only if breakGroups is true
        /// </summary>
        /// <returns>action status</returns>
        protected override ActionResult ExecuteInternal()
        {
            // Groups are removed before part contents when breaking, so the groups are gone before
            // their contents are cleared.
            if(breakGroups)
            {
                removeReportGroupsAction.Execute();
            }
            // Contents are always removed; breakGroups only adds the group removal first.
            removeReportPartContentAction.Execute();

            // Success is returned whatever the inner actions return, since their results are not
            // checked.
            return ActionResult.Success;
        }
    }
}
