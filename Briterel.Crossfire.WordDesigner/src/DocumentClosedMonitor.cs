/*
 * Raises DocumentAfterClose once Word has shut down a document, passing the identity of the
 * container that was closed. Word's DocumentBeforeClose is hooked only while the public event has
 * subscribers. When it fires, the closing document is wrapped as a VSTO document and its Shutdown
 * event is watched. Shutdown then raises the internal event and stops the watch. Only one document
 * is tracked at a time, in documentBeingClosed. A nested ApplicationWindow subclasses Word's main
 * window to catch WM_CLOSE.
 */
using System;

using ElvaVio.Common.Office.Word;
using ElvaVio.OfficeConnect.Reporting.Clients;

using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Tools.Word.Extensions;

using Briterel.Crossfire.VSTOCommon.Interfaces;

namespace Briterel.Crossfire.WordDesigner
{
    sealed class DocumentClosedMonitor : IDisposable
    {
        public DocumentClosedMonitor(Microsoft.Office.Interop.Word.Application application)
        {
            // Guards eventSubscriptionCount, together with attaching and detaching the Word
            // handler in the event accessors.
            this.objectLock = new object();

            this.application = application ?? throw new ArgumentNullException("application");
            // Reading Value for the first time gets the window handle and subclasses the window.
            // Passing false means that first read is not guarded against concurrent access.
            this.applicationWindow = new Lazy<ApplicationWindow>(() =>
            {
                var hwnd = this.application.GetWindowHandle();
                return new ApplicationWindow(hwnd);
            }, false);
        }
        /// <summary>
        /// Occurs when a document has closed.
        /// </summary>
        private event EventHandler<DocumentAfterCloseEventArgs> DocumentAfterCloseInternal;

        /// <summary>
        /// Occurs when a document has closed. Word's DocumentBeforeClose is listened to while
        /// anyone subscribes.
        /// </summary>
        public event EventHandler<DocumentAfterCloseEventArgs> DocumentAfterClose
        {
            add
            {
                lock (this.objectLock)
                {
                    // The post-increment attaches the Word handler only on the move from 0 to 1.
                    // For example, a third subscriber only raises the count from 2 to 3.
                    if (this.eventSubscriptionCount++ == 0)
                    {
                        ((ApplicationEvents4_Event)this.application).DocumentBeforeClose += OnDocumentBeforeClose;
                    }

                    this.DocumentAfterCloseInternal += value;
                }
            }

            remove
            {
                lock (this.objectLock)
                {
                    this.DocumentAfterCloseInternal -= value;
                    // The count test stops an unmatched remove from driving the count below zero.
                    // The Word handler is detached only when the count drops from 1 to 0.
                    if (this.eventSubscriptionCount > 0 && --this.eventSubscriptionCount == 0)
                    {
                        ((ApplicationEvents4_Event)this.application).DocumentBeforeClose -= OnDocumentBeforeClose;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Repeated calls return early. The window is disposed only if Value was already created,
        /// so disposing never triggers the subclassing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing && this.applicationWindow.IsValueCreated)
            {
                this.applicationWindow.Value.Dispose();
            }

            this.disposed = true;
        }

        /// <param name="document">The document that is about to close.</param>
        /// <param name="Cancel">
        /// This parameter does nothing. If a document is being closed and this event's handler is called, 
        /// the document has already been set to close and there's nothing that can stop it.
        /// </param>
        private void OnDocumentBeforeClose(Microsoft.Office.Interop.Word.Document document, ref bool Cancel)
        {
            // Does nothing if Cancel is already true. Any document still tracked is unhooked
            // first, so at most one Shutdown subscription exists at a time.
            if (!Cancel)
            {
                StopMonitoringDocument();
                this.documentBeingClosed = new DocumentInfo(document.GetVstoObject(Globals.Factory), document.GetDocumentContainerIdentity());
                StartMonitoringDocument();
            }
        }

        private void DocumentShutdown(object sender, EventArgs e)
        {
            // Reports the identity captured at before-close time. Listeners run before tracking is
            // cleared.
            this.DocumentAfterCloseInternal?.Invoke(this, new DocumentAfterCloseEventArgs(this.documentBeingClosed.Id));
            StopMonitoringDocument();
        }

        private void ApplicationWindowClosed(object sender, EventArgs e)
        {
            StopMonitoringDocument();
        }

        private void StartMonitoringDocument()
        {
            this.documentBeingClosed.Document.Shutdown += DocumentShutdown;
        }

        private void StopMonitoringDocument()
        {
            // The null guard lets this run when nothing is tracked, as on the first close seen by
            // OnDocumentBeforeClose.
            if (this.documentBeingClosed == null)
            {
                return;
            }
            this.documentBeingClosed.Document.Shutdown -= DocumentShutdown;
            this.documentBeingClosed = null;
        }

        private ApplicationWindow CreateApplicationWindow()
        {
            IntPtr handle = this.application.GetWindowHandle();
            return new ApplicationWindow(handle);
        }

        private readonly Microsoft.Office.Interop.Word.Application application;

        private readonly Lazy<ApplicationWindow> applicationWindow;
        private readonly object objectLock;
        /// <summary>
        /// Null whenever no document is being watched. It is set in OnDocumentBeforeClose and
        /// cleared only by StopMonitoringDocument.
        /// </summary>
        private DocumentInfo documentBeingClosed;

        /// <summary>
        /// Number of handlers currently subscribed through the public DocumentAfterClose accessor.
        /// </summary>
        private int eventSubscriptionCount;

        private bool disposed;

        private class DocumentInfo
        {
            public DocumentInfo(Microsoft.Office.Tools.Word.Document document, DocumentContainerIdentity id)
            {
                this.Document = document;
                this.Id = id;
            }

            public Microsoft.Office.Tools.Word.Document Document { get; }
            public DocumentContainerIdentity Id { get; }
        }

        private class ApplicationWindow : IDisposable
        {
            private readonly ElvaVio.Common.NativeWindowEx nativeWindow;

            public ApplicationWindow(IntPtr hwnd)
            {
                // Routes the window's messages to SubClassProc, under the fixed subClassId that
                // every instance shares.
                this.nativeWindow = new ElvaVio.Common.NativeWindowEx(subClassId, hwnd, this.SubClassProc);
            }

            private const int WM_CLOSE = 0x0010;
            private bool disposed;

            public event EventHandler Closed;

            /// <summary>
            /// This method is looking for the WM_CLOSE message in order to determine when a word doc is about to
            /// close. At this point, we should clean up any open document dependent windows.
            /// </summary>
            private int SubClassProc(
                    IntPtr hWnd,
                    IntPtr Msg,
                    IntPtr wParam,
                    IntPtr lParam,
                    IntPtr uIdSubclass,
                    IntPtr dwRefData)
            {
                // Order matters on WM_CLOSE. Closed is raised first, then the subclass is removed,
                // then the same message is posted back to the window.
                if (Msg.ToInt32() == WM_CLOSE)
                {
                    // fire the event first, then remove the subclass and re-post the message that we just
                    // did a few tricks with so that Word can finish closing.
                    this.Closed?.Invoke(this, EventArgs.Empty);
                    nativeWindow.Dispose();
                    // Because the subclass was removed just before, the reposted WM_CLOSE reaches
                    // the window without passing through SubClassProc again.
                    NativeMethods.PostMessage(hWnd, Convert.ToUInt32(Msg.ToInt32()), wParam, lParam);
                }

                return 0;
            }

            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (this.disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.nativeWindow.Dispose();
                }

                this.disposed = true;
            }
            private static readonly IntPtr subClassId = new IntPtr(100);
        }
    }
}
