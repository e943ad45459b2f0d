using Briterel.Crossfire.Presenters.Events;

namespace Briterel.Crossfire.Presenters.DesignerManager.Interfaces
{
    /// <summary>
    /// The designer's controller as its panes and the host see it: the event router they subscribe
    /// to and the data providers they read from.
    /// </summary>
    public interface IDesignerManager
    {
        IDesignerEventRouter DesignerEventRouter { get; }

        IDesignerDataProvider DesignerDataProvider { get; }
    }
}
