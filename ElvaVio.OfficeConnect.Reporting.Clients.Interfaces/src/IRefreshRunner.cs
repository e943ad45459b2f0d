using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IRefreshRunner
    {
        /// <summary>
        /// An anonymous selection is the highest level of selection made by the user. This will equal the regular excel selection,
        /// unless you are novigating with human navigation, in which case it is the human navigation selection, since that is the higheslt level.
        /// 
        /// This function takes one of these two and returns if it is a valid destination. If it is valid, we may attempt refreshes.
        /// </summary>
        bool CanRefreshSelectedRange(IWorkbookClient workbookClient);
        /// <summary>
        /// Are there any non-hidden, non-preview sheets?
        /// </summary>
        bool CanRefreshSelectedSheets(IWorkbookClient workbookClient);
        /// <summary>
        /// Are there any non-hidden, non-preview sheets?
        /// </summary>
        bool CanRefreshActiveSheet(IWorkbookClient workbookClient);
        /// <summary>
        /// Checks whether the given locations can be refreshed.
        /// </summary>
        bool CanRefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations);

        Task RefreshSelectedRange(IWorkbookClient workbookClient);
        Task RefreshSelectedSheets(IWorkbookClient workbookClient);
        Task RefreshSheets(IWorkbookClient workbookClient, IEnumerable<string> sheetNames);
        Task RefreshActiveSheet(IWorkbookClient workbookClient);
        Task RefreshWorkbook(IWorkbookClient workbookClient);
        Task RefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations);

        /// <summary>
        /// The overload without arguments checks across all workbooks.
        /// </summary>
        bool IsRefreshInProgress(IWorkbookClient workbookClient);
        bool IsRefreshInProgress();

        void CancelRefreshIfInProgress(Identity workbookIdentity);
    }
}
