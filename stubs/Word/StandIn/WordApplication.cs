// Plain in-memory stand-in of the Word application (Microsoft.Office.Interop.Word.Application): the
// open documents, the active window and its selection, options, and the application events the
// add-ins subscribe to. A host program (OfficeHost) creates it, opens and saves documents through
// Documents and the documents' SaveAs2, and reports right clicks through RaiseRightClick.
namespace OfficeStandIn.Word
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Core;
    using W = Microsoft.Office.Interop.Word;

    public class WordApplication : W.Application
    {
        private readonly List<WordDocument> documents = new List<WordDocument>();
        private WordDocument active;
        private int untitledCount;

        public WordApplication()
        {
            Options = new WordOptions();
            AutoCorrect = new WordAutoCorrect();
            Dialogs = new WordDialogs();
            CommandBars = new CommandBarCollection(this);
        }

        public event W.ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        public event W.ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

        public event W.ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;

        public event W.ApplicationEvents4_NewDocumentEventHandler NewDocument;

        public event W.ApplicationEvents4_WindowActivateEventHandler WindowActivate;

        public event W.ApplicationEvents4_WindowBeforeRightClickEventHandler WindowBeforeRightClick;

        public event W.ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;

        public W.Application Application => this;

        public W.Documents Documents => new WordDocuments(this);

        public W.Document ActiveDocument => active ?? throw new COMException("This command is not available because no document is open.");

        /// <summary>The active document, or null (for the host).</summary>
        public WordDocument ActiveWordDocument => active;

        public W.Window ActiveWindow => active?.Window;

        public W.Selection Selection => active?.Window.Selection;

        public W.Options Options { get; }

        public W.AutoCorrect AutoCorrect { get; }

        public W.Dialogs Dialogs { get; }

        public CommandBars CommandBars { get; }

        public string Caption { get; set; } = "Word";

        public string StatusBar { get; set; } = string.Empty;

        public bool ScreenUpdating { get; set; } = true;

        public bool DisplayStatusBar { get; set; } = true;

        public W.WdAlertLevel DisplayAlerts { get; set; } = W.WdAlertLevel.wdAlertsAll;

        public bool Visible { get; set; } = true;

        public bool CheckLanguage { get; set; } = true;

        public string UserName { get; set; } = Environment.UserName;

        internal IReadOnlyList<WordDocument> OpenDocuments => documents;

        /// <summary>
        /// Always counts 96 pixels per inch and ignores fVertical, while Word converts with the
        /// screen's actual resolution, which can differ between the two axes.
        /// </summary>
        public float PointsToPixels(float Points, object fVertical = null) => Points * 96f / 72f;

        /// <summary>
        /// Does nothing here, whereas Word brings its window to the front.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// Only closes the documents. With SaveChanges not given they close unsaved, whereas Word
        /// asks the user by default. OriginalFormat and RouteDocument are ignored.
        /// </summary>
        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (WordDocument document in documents.ToList())
            {
                ((W._Document)document).Close(SaveChanges ?? W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>Creates a new empty document (Documents.Add).</summary>
        public WordDocument AddDocument()
        {
            var document = new WordDocument(this, null, "Document" + (++untitledCount));
            documents.Add(document);
            NewDocument?.Invoke(document);
            SetActive(document);
            return document;
        }

        /// <summary>Opens a .docx file (Documents.Open).</summary>
        public WordDocument OpenDocument(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            WordDocument open = documents.FirstOrDefault(d => string.Equals(d.FullName, fullPath, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                SetActive(open);
                return open;
            }

            var document = new WordDocument(this, fullPath, System.IO.Path.GetFileName(fullPath));
            DocxFormat.Load(document, fullPath);
            documents.Add(document);
            DocumentOpen?.Invoke(document);
            SetActive(document);
            return document;
        }

        /// <summary>The host's report of a right click on the selection; returns whether an add-in cancelled Word's own menu.</summary>
        public bool RaiseRightClick()
        {
            bool cancel = false;
            if (active != null)
            {
                WindowBeforeRightClick?.Invoke(active.Window.Selection, ref cancel);
            }

            return cancel;
        }

        internal void SetActive(WordDocument document)
        {
            if (active != document)
            {
                active = document;
                WindowActivate?.Invoke(document, document.Window);
            }
        }

        internal bool BeforeSave(WordDocument document)
        {
            bool saveAsUi = false;
            bool cancel = false;
            DocumentBeforeSave?.Invoke(document, ref saveAsUi, ref cancel);
            return !cancel;
        }

        internal bool BeforeClose(WordDocument document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            return !cancel;
        }

        internal void Closed(WordDocument document)
        {
            documents.Remove(document);
            if (active == document)
            {
                active = null;
                if (documents.Count > 0)
                {
                    SetActive(documents[documents.Count - 1]);
                }
            }
        }

        internal void SelectionChanged(WordSelection selection)
        {
            if (selection.Owner == active)
            {
                WindowSelectionChange?.Invoke(selection);
            }
        }

        private sealed class WordDocuments : W.Documents
        {
            private readonly WordApplication application;

            public WordDocuments(WordApplication application)
            {
                this.application = application;
            }

            public int Count => application.documents.Count;

            public W.Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
                => application.AddDocument();

            public W.Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null)
                => application.OpenDocument(Convert.ToString(FileName));

            // Enumerates a copy, so that documents may close while the caller walks them.
            public IEnumerator GetEnumerator() => application.documents.ToList().GetEnumerator();
        }
    }

    internal sealed class WordOptions : W.Options
    {
        public bool Pagination { get; set; } = true;

        public bool CheckGrammarAsYouType { get; set; } = true;

        public bool CheckSpellingAsYouType { get; set; } = true;
    }

    internal sealed class WordAutoCorrect : W.AutoCorrect
    {
        public bool CorrectCapsLock { get; set; } = true;

        public bool CorrectDays { get; set; } = true;

        public bool CorrectHangulAndAlphabet { get; set; } = true;

        public bool CorrectInitialCaps { get; set; } = true;

        public bool CorrectKeyboardSetting { get; set; }

        public bool CorrectSentenceCaps { get; set; } = true;

        public bool CorrectTableCells { get; set; } = true;
    }

    /// <summary>Word's built-in dialogs; there is no printer here, so each dialog closes at once as cancelled (0).</summary>
    internal sealed class WordDialogs : W.Dialogs
    {
        public W.Dialog this[W.WdWordDialog Index] => new WordDialog();

        public IEnumerator GetEnumerator() => Enumerable.Empty<W.Dialog>().GetEnumerator();

        private sealed class WordDialog : W.Dialog
        {
            public int Show(object TimeOut = null) => 0;
        }
    }
}
