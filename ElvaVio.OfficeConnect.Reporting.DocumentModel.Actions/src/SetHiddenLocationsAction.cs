/*
 * Runs as a reversible action that replaces a sheet's hidden locations with a given set and, on
 * revert, restores the set present before execution.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class SetHiddenLocationsAction : ReversibleAction
    {
        private readonly HiddenLocationsHelper hiddenLocationsHelper;

        public SetHiddenLocationsAction(IWorkbookClient workbookClient, Sheet sheet, IEnumerable<ILocationInfo> hiddenLocations)
        {
            // A null set is rejected by the helper's constructor.
            this.hiddenLocationsHelper = new HiddenLocationsHelper(workbookClient, sheet, hiddenLocations);
        }

        protected override ActionResult ExecuteInternal()
        {
            this.hiddenLocationsHelper.AddHiddenLocations();
            return new ActionResult(ActionEndState.Success);
        }

        protected override ActionResult RevertInternal()
        {
            // Uses the copy saved during execution; reverting without a prior execute, or after an
            // empty previous list, leaves an empty list.
            this.hiddenLocationsHelper.RemoveHiddenLocations();
            return new ActionResult(ActionEndState.Success);
        }
    }
}
