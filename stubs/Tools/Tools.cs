// Stand-in for the VSTO runtime's programming model (Microsoft.Office.Tools and
// Microsoft.Office.Tools.Ribbon): the add-in base class that a VSTO-shaped ThisAddIn derives from,
// custom task panes and the factory handed to the add-in. The runtime's part (creating and starting
// the add-in) is OfficeStandIn.Tools.AddInHost.
namespace Microsoft.Office.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.Office.Core;

    /// <summary>Creates the runtime objects of an add-in (what ThisAddIn's designer half asks for).</summary>
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);

        Ribbon.RibbonFactory GetRibbonFactory();
    }

    /// <summary>
    /// Base of an add-in's ThisAddIn. The runtime creates the add-in with (factory, service provider),
    /// then calls Initialize, asks for the ribbon (RequestService), calls FinishInitialization (where
    /// the designer half calls InternalStartup and OnStartup), and at the end OnShutdown and Dispose.
    /// </summary>
    public abstract class AddInBase : IDisposable
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            PrimaryCookie = primaryCookie;
            Identifier = identifier;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        public Factory Factory { get; }

        public string PrimaryCookie { get; }

        public string Identifier { get; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gets a host object (the application) by its type; cookie names it ("Application").</summary>
        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        /// <summary>Returns the ribbon when the host asks for <see cref="IRibbonExtensibility"/>.</summary>
        protected virtual object RequestService(Guid serviceGuid)
        {
            return serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        // The runtime's entry points (OfficeStandIn.Tools.AddInHost).
        internal void RunInitialize() => Initialize();

        internal object RunRequestService(Guid serviceGuid) => RequestService(serviceGuid);

        internal void RunFinishInitialization() => FinishInitialization();

        internal void RunShutdown() => OnShutdown();
    }

    /// <summary>A task pane that shows a user control beside a document window.</summary>
    public interface CustomTaskPane : IDisposable
    {
        event EventHandler VisibleChanged;

        UserControl Control { get; }

        string Title { get; }

        object Window { get; }

        bool Visible { get; set; }

        MsoCTPDockPosition DockPosition { get; set; }

        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        int Width { get; set; }

        int Height { get; set; }
    }

    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        int Count { get; }

        CustomTaskPane this[int index] { get; }

        CustomTaskPane Add(UserControl control, string title);

        CustomTaskPane Add(UserControl control, string title, object window);

        bool Remove(CustomTaskPane customTaskPane);

        void RemoveAt(int index);

        void BeginInit();

        void EndInit();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>Creates the designer ribbons of an add-in; the add-ins here build their ribbon XML themselves.</summary>
    public interface RibbonFactory
    {
    }

    /// <summary>Base of the generated ThisRibbonCollection.</summary>
    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; }
    }
}
