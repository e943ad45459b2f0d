using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
	/// <summary>
	/// Wiring of the Word application's events to this design application.
	/// </summary>
	public partial class WordDesignApplication
	{
		/// <summary>
		/// Collapses the current selection to its start.
		/// </summary>
		public void CollapseSelection()
		{
			theApp.Selection.Collapse();
		}

		/// <summary>
		/// Subscribes to the host's events; call once, paired with RemoveApplicationEventHandlers.
		/// </summary>
		public void AddApplicationEventHandlers()
		{
			var events = (Word.ApplicationEvents4_Event)theApp;
			events.WindowSelectionChange += theApp_WindowSelectionChange;
			events.NewDocument += theApp_NewDocument;
			events.DocumentOpen += theApp_DocumentOpen;
			events.DocumentBeforeSave += theApp_DocumentBeforeSave;
			events.DocumentBeforeSave += OnDocumentBeforeSave;
			events.WindowActivate += WindowActivate;
			events.WindowBeforeRightClick += theApp_WindowBeforeRightClick;
			monitor.DocumentAfterClose += OnDocumentAfterClose;
		}

		public void RemoveApplicationEventHandlers()
		{
			var events = (Word.ApplicationEvents4_Event)theApp;
			events.WindowSelectionChange -= theApp_WindowSelectionChange;
			events.NewDocument -= theApp_NewDocument;
			events.DocumentOpen -= theApp_DocumentOpen;
			events.DocumentBeforeSave -= theApp_DocumentBeforeSave;
			events.DocumentBeforeSave -= OnDocumentBeforeSave;
			events.WindowActivate -= WindowActivate;
			events.WindowBeforeRightClick -= theApp_WindowBeforeRightClick;
			monitor.DocumentAfterClose -= OnDocumentAfterClose;
		}
	}
}
