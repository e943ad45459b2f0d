using System;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// Base of the designer's event handlers: registering with a designer manager takes its data
    /// providers and router and subscribes the handler's events; unregistering or disposing
    /// detaches them again.
    /// </summary>
    public abstract class DesignerHandlerBase : IDesignerHandler, IDisposable
    {
        protected IDesignerEventRouter designerEventRouter;

        protected bool Disposed { get; private set; }

        public void RegisterWith(IDesignerManager designerManager)
        {
            // Detaching first means a second RegisterWith never leaves the handler on two routers,
            // and a null manager leaves it registered nowhere.
            Unregister();
            if (designerManager == null)
            {
                return;
            }

            // Providers are set before the router is taken, so they are already in place when
            // ConnectDesignerHandlers runs.
            SetProviders(designerManager.DesignerDataProvider);

            designerEventRouter = designerManager.DesignerEventRouter;
            if (designerEventRouter != null)
            {
                designerEventRouter.RegisterEventHandler(this);
                ConnectDesignerHandlers();
            }
        }

        public void Unregister()
        {
            if (designerEventRouter != null)
            {
                designerEventRouter.UnRegisterEventHandler(this);
                DisconnectDesignerHandlers();
                // Clearing the router makes a repeated Unregister, or a Dispose after Unregister,
                // do nothing.
                designerEventRouter = null;
            }
        }

        protected abstract void ConnectDesignerHandlers();

        protected abstract void DisconnectDesignerHandlers();

        protected virtual void SetProviders(IDesignerDataProvider designerDataProvider)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unregistering happens at most once, and only on an explicit Dispose; Disposed is set
            // on every path.
            if (!Disposed && disposing)
            {
                Unregister();
            }
            Disposed = true;
        }
    }
}
