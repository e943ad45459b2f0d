/*
 * Declares the browser control's DWebBrowserEvents2 COM event interface so that managed code can
 * receive its events. A class that implements the interface can be attached as a connection point
 * sink. The ExplorerEventId dispatch IDs route each late-bound call to the matching method.
 * Arguments marked ref object arrive as boxed VARIANTs. The ref bool cancel arguments let the sink
 * stop the action being reported.
 */
namespace ElvaVio.OfficeConnect.Windows
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using Forms = System.Windows.Forms;

	/// <summary>
	/// DWebBrowserEvents2 event handlers.
	/// </summary>
	internal static class UnsafeNativeMethods
	{
		/// <summary>
		/// Because of InterfaceIsIDispatch, the control calls these methods through IDispatch by
		/// DispId alone, so method names and declaration order do not matter. The GUID must match
		/// the event interface that the control fires.
		/// </summary>
		[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
		  TypeLibType(TypeLibTypeFlags.FHidden),
		  InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
		public interface DWebBrowserEvents2
		{
			[DispId((int)ExplorerEventId.StatusTextChange)]
			void StatusTextChange([In] string text);

			[DispId((int)ExplorerEventId.ProgressChange)]
			void ProgressChange([In] int progress, [In] int progressMax);

			[DispId((int)ExplorerEventId.CommandStateChange)]
			void CommandStateChange([In] long command, [In] bool enable);

			[DispId((int)ExplorerEventId.DownloadBegin)]
			void DownloadBegin();

			[DispId((int)ExplorerEventId.DownloadComplete)]
			void DownloadComplete();

			[DispId((int)ExplorerEventId.TitleChange)]
			void TitleChange([In] string text);

			[DispId((int)ExplorerEventId.PropertyChange)]
			void PropertyChange([In] string szProperty);

			/// <summary>
			/// URL, flags, target frame, post data and headers arrive boxed in ref object. Setting
			/// cancel to true stops the navigation before it starts.
			/// </summary>
			[DispId((int)ExplorerEventId.BeforeNavigate2)]
			void BeforeNavigate2(
				[In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
				[In] ref object URL,
				[In] ref object flags,
				[In] ref object targetFrameName,
				[In] ref object postData,
				[In] ref object headers,
				[In, Out] ref bool cancel);

			/// <summary>
			/// Setting cancel to true stops the new window from opening.
			/// </summary>
			[DispId((int)ExplorerEventId.NewWindow2)]
			void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object pDisp, [In, Out] ref bool cancel);

			[DispId((int)ExplorerEventId.NavigateComplete2)]
			void NavigateComplete2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);

			[DispId((int)ExplorerEventId.DocumentComplete)]
			void DocumentComplete([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);

			[DispId((int)ExplorerEventId.OnQuit)]
			void OnQuit();

			[DispId((int)ExplorerEventId.OnVisible)]
			void OnVisible([In] bool visible);

			[DispId((int)ExplorerEventId.OnToolBar)]
			void OnToolBar([In] bool toolBar);

			[DispId((int)ExplorerEventId.OnMenuBar)]
			void OnMenuBar([In] bool menuBar);

			[DispId((int)ExplorerEventId.OnStatusBar)]
			void OnStatusBar([In] bool statusBar);

			[DispId((int)ExplorerEventId.OnFullScreen)]
			void OnFullScreen([In] bool fullScreen);

			[DispId((int)ExplorerEventId.OnTheaterMode)]
			void OnTheaterMode([In] bool theaterMode);

			[DispId((int)ExplorerEventId.WindowSetResizable)]
			void WindowSetResizable([In] bool resizable);

			[DispId((int)ExplorerEventId.WindowSetLeft)]
			void WindowSetLeft([In] int left);

			[DispId((int)ExplorerEventId.WindowSetTop)]
			void WindowSetTop([In] int top);

			[DispId((int)ExplorerEventId.WindowSetWidth)]
			void WindowSetWidth([In] int width);

			[DispId((int)ExplorerEventId.WindowSetHeight)]
			void WindowSetHeight([In] int height);

			/// <summary>
			/// Setting cancel to true keeps the window open when a close is requested.
			/// </summary>
			[DispId((int)ExplorerEventId.WindowClosing)]
			void WindowClosing([In] bool isChildWindow, [In, Out] ref bool cancel);

			[DispId((int)ExplorerEventId.ClientToHostWindow)]
			void ClientToHostWindow([In, Out] ref long cx, [In, Out] ref long cy);

			[DispId((int)ExplorerEventId.SetSecureLockIcon)]
			void SetSecureLockIcon([In] int secureLockIcon);

			/// <summary>
			/// Setting cancel to true stops the file download.
			/// </summary>
			[DispId((int)ExplorerEventId.FileDownload)]
			void FileDownload([In, Out] ref bool cancel);

			/// <summary>
			/// statusCode holds a boxed int, such as the HRESULT constants in
			/// WebBrowserNavigateErrorEventArgs. Setting cancel to true stops the control's own
			/// error handling for the failed navigation.
			/// </summary>
			[DispId((int)ExplorerEventId.NavigateError)]
			void NavigateError(
				[In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
				[In] ref object URL,
				[In] ref object frame,
				[In] ref object statusCode,
				[In, Out] ref bool cancel);

			[DispId((int)ExplorerEventId.PrintTemplateInstantiation)]
			void PrintTemplateInstantiation([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);

			[DispId((int)ExplorerEventId.PrintTemplateTeardown)]
			void PrintTemplateTeardown([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);

			[DispId((int)ExplorerEventId.UpdatePageStatus)]
			void UpdatePageStatus([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object nPage, [In] ref object fDone);

			[DispId((int)ExplorerEventId.PrivacyImpactedStateChange)]
			void PrivacyImpactedStateChange([In] bool bImpacted);
		}
	}
}
