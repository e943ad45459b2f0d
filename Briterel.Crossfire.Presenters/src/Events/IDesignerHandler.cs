using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// A listener of the designer's events; it attaches itself to a designer manager's router.
    /// </summary>
    public interface IDesignerHandler
    {
        void RegisterWith(IDesignerManager designerManager);

        void Unregister();
    }
}
