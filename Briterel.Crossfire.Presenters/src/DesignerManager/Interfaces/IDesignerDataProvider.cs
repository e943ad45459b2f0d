using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.DesignerManager.Interfaces
{
    /// <summary>
    /// The data providers of the designer's presenters.
    /// </summary>
    public interface IDesignerDataProvider
    {
        IFolioProvider FolioProvider { get; }

        IReviewDataProvider ReviewDataProvider { get; }
    }
}
