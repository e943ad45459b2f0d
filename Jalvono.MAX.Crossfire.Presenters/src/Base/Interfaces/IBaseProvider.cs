using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.Base.Interfaces
{
    /// <summary>
    /// What every data provider of the presenters does for them: log a failure and bring a region
    /// of the design document into view.
    /// </summary>
    public interface IBaseProvider
    {
        void LogException(Exception exception);

        void ActivateRegion(IRegionKey regionKey);
    }
}
