namespace CrossfireDesigner
{
    /// <summary>
    /// The VSTO-generated half of the add-in: the runtime creates it with its factory, hands it the
    /// Excel application and the task pane collection, and starts it (InternalStartup, then
    /// Startup); at the end Shutdown, then the task panes are disposed.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed partial class ThisAddIn : global::Microsoft.Office.Tools.AddInBase
    {
        internal global::Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal global::Microsoft.Office.Interop.Excel.Application Application;

        public ThisAddIn(global::Microsoft.Office.Tools.Excel.ApplicationFactory factory, global::System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<global::Microsoft.Office.Interop.Excel.Application>(typeof(global::Microsoft.Office.Interop.Excel.Application), "Application");
            Globals.ThisAddIn = this;
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            this.CustomTaskPanes.Dispose();
        }
    }

    /// <summary>
    /// The add-in's designer ribbons; this add-in builds its ribbon XML itself (RibbonView), so it
    /// holds none.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class ThisRibbonCollection : global::Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(global::Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;

        private static ThisRibbonCollection _ThisRibbonCollection;
    }
}
