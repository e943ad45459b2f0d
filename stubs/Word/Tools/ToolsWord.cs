// Stand-in for the VSTO runtime's Word programming model (Microsoft.Office.Tools.Word): the factory a
// Word add-in is created with, the VSTO host item of a Word document (its Shutdown event) and the
// GetVstoObject extension; plus the plain factory that the VSTO stand-in hands to a Word add-in.
namespace Microsoft.Office.Tools.Word
{
    using System;

    /// <summary>The factory of a Word add-in (Globals.Factory): the common factory and the document host items.</summary>
    public interface ApplicationFactory : Factory
    {
        Document GetVstoObject(Microsoft.Office.Interop.Word._Document document);
    }

    /// <summary>The VSTO host item of a Word document.</summary>
    public interface Document : IDisposable
    {
        /// <summary>Raised when the document has closed.</summary>
        event EventHandler Shutdown;

        /// <summary>The document's Close event (Close itself is the method).</summary>
        event Microsoft.Office.Interop.Word.DocumentEvents2_CloseEventHandler CloseEvent;

        event Microsoft.Office.Interop.Word.DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;

        Microsoft.Office.Interop.Word.Document InnerObject { get; }

        Microsoft.Office.Interop.Word.Range Content { get; }

        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }
}

namespace Microsoft.Office.Tools.Word.Extensions
{
    using Microsoft.Office.Tools.Word;

    public static class DocumentVstoExtensions
    {
        /// <summary>Gets the VSTO host item of a Word document from the add-in's factory.</summary>
        public static Document GetVstoObject(this Microsoft.Office.Interop.Word._Document document, ApplicationFactory factory)
        {
            if (factory == null)
            {
                throw new System.ArgumentNullException(nameof(factory));
            }

            return factory.GetVstoObject(document);
        }
    }
}

namespace OfficeStandIn.Tools.Word
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Tools.Word;
    using OfficeStandIn.Tools;
    using InteropWord = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The factory the VSTO stand-in hands to a Word add-in: task panes and ribbon factory as for every
    /// add-in, and one host item per open document, which raises Shutdown when its document closes.
    /// </summary>
    public class WordApplicationFactory : StandInFactory, ApplicationFactory
    {
        private readonly Dictionary<InteropWord.Document, VstoDocument> documents = new Dictionary<InteropWord.Document, VstoDocument>();

        public Document GetVstoObject(InteropWord._Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var inner = (InteropWord.Document)document;
            if (!documents.TryGetValue(inner, out VstoDocument result))
            {
                result = new VstoDocument(inner, () => documents.Remove(inner));
                documents.Add(inner, result);
            }

            return result;
        }

        private sealed class VstoDocument : Document
        {
            private readonly Action forget;

            public VstoDocument(InteropWord.Document inner, Action forget)
            {
                InnerObject = inner;
                this.forget = forget;
                ((InteropWord.DocumentEvents2_Event)inner).Close += OnClose;
            }

            public event EventHandler Shutdown;

            public event InteropWord.DocumentEvents2_CloseEventHandler CloseEvent;

            public event InteropWord.DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd
            {
                add => InnerObject.ContentControlAfterAdd += value;
                remove => InnerObject.ContentControlAfterAdd -= value;
            }

            public InteropWord.Document InnerObject { get; }

            public InteropWord.Range Content => InnerObject.Content;

            public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
            {
                ((InteropWord._Document)InnerObject).Close(SaveChanges, OriginalFormat, RouteDocument);
            }

            // As in VSTO: the document's Close event first, then Shutdown.
            private void OnClose()
            {
                Dispose();
                CloseEvent?.Invoke();
                Shutdown?.Invoke(this, EventArgs.Empty);
            }

            public void Dispose()
            {
                ((InteropWord.DocumentEvents2_Event)InnerObject).Close -= OnClose;
                forget();
            }
        }
    }
}
