namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
	/// Dispatch ids of the web browser's DWebBrowserEvents2 events (exdispid.h).
	/// </summary>
	internal enum ExplorerEventId
	{
		/// <summary>
		/// Values must match the dispatch ids the browser passes to the event sink's Invoke.
		/// Renumbering breaks event routing; gaps are ids not handled.
		/// </summary>
		StatusTextChange = 102,
		DownloadComplete = 104,
		CommandStateChange = 105,
		DownloadBegin = 106,
		ProgressChange = 108,
		PropertyChange = 112,
		TitleChange = 113,
		PrintTemplateInstantiation = 225,
		PrintTemplateTeardown = 226,
		UpdatePageStatus = 227,
		BeforeNavigate2 = 250,
		NewWindow2 = 251,
		NavigateComplete2 = 252,
		OnQuit = 253,
		OnVisible = 254,
		OnToolBar = 255,
		OnMenuBar = 256,
		OnStatusBar = 257,
		OnFullScreen = 258,
		DocumentComplete = 259,
		OnTheaterMode = 260,
		WindowSetResizable = 262,
		WindowClosing = 263,
		WindowSetLeft = 264,
		WindowSetTop = 265,
		WindowSetWidth = 266,
		WindowSetHeight = 267,
		ClientToHostWindow = 268,
		SetSecureLockIcon = 269,
		FileDownload = 270,
		NavigateError = 271,
		PrivacyImpactedStateChange = 272
	}
}
