/*
 * Runs as a reversible action that either strips the given cell addresses from a sheet's hidden
 * locations or, when built without a list, clears the list entirely.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class RemoveHiddenLocationsAction : ReversibleAction
    {
        private readonly HiddenLocationsHelper hiddenLocationsHelper;
        /// <summary>
        /// Null only with the two-argument constructor, which is what selects the clear-all path.
        /// </summary>
        private readonly IEnumerable<Location> locations;

        public RemoveHiddenLocationsAction(IWorkbookClient workbookClient, Sheet sheet)
        {
            this.hiddenLocationsHelper = new HiddenLocationsHelper(workbookClient, sheet);
        }

        public RemoveHiddenLocationsAction(IWorkbookClient workbookClient, Sheet sheet, IEnumerable<Location> locations)
        {
            this.hiddenLocationsHelper = new HiddenLocationsHelper(workbookClient, sheet);
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
        }

        protected override ActionResult ExecuteInternal()
        {
            if (this.locations != null)
            {
                // Removes matching addresses from the definition without touching the location
                // manager.
                this.hiddenLocationsHelper.RemoveHiddenLocations(this.locations);
            }
            else
            {
                // The helper has no requested list, so this unregisters the current cell-reference
                // locations and sets the definition's list to null.
                this.hiddenLocationsHelper.AddHiddenLocations();
            }
            return new ActionResult(ActionEndState.Success);
        }
    }
}
