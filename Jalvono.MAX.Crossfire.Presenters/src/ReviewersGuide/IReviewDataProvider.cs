using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide
{
    /// <summary>
    /// Data provider of the review (explorer) presenter: the tagged items of a document that pass
    /// a review filter, ordered by the given comparers.
    /// </summary>
    public interface IReviewDataProvider
    {
        IEnumerable<IExplorerItem> GetExplorerItems(DocumentContainerIdentity documentContainerId,
            FilterParameterPackage filterPackage,
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock);

        /// <summary>
        /// With rebuildData false, the tags collected by the last call are filtered again.
        /// </summary>
        IEnumerable<IExplorerItem> GetExplorerItems(DocumentContainerIdentity documentContainerId,
            FilterParameterPackage filterPackage,
            IComparer<IExplorerItem> comparerSheet,
            IComparer<IExplorerItem> comparerNoteBlock,
            bool rebuildData);
    }
}
