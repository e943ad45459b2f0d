namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The runtime half of the add-in (what VSTO generates): created by the VSTO runtime with the Word
    /// add-in factory and the host's service provider, it takes the Word application and the custom
    /// task pane collection, then runs InternalStartup and Startup.
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Microsoft.Office.Interop.Word.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Word.Application>(typeof(Microsoft.Office.Interop.Word.Application), "Application");
            Globals.ThisAddIn = this;
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CustomTaskPanes?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
