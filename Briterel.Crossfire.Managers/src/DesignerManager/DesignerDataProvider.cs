using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;

namespace Briterel.Crossfire.Managers.DesignerManager
{
    /// <summary>
    /// The designer's data providers: a folio provider, and the document data manager for the
    /// review filters. Both are made on first use, since the document data manager needs the
    /// active session.
    /// </summary>
    public class DesignerDataProvider : IDesignerDataProvider
    {
        private IFolioProvider folioProvider;

        public IFolioProvider FolioProvider
        {
            get { return folioProvider ?? (folioProvider = new FolioProvider()); }
        }

        public IReviewDataProvider ReviewDataProvider
        {
            get { return DocumentDataManager.TheMgr; }
        }
    }
}
