// Stand-in for the Word primary interop assembly (Microsoft.Office.Interop.Word): plain interfaces
// with only the members, events and enums the add-ins call. Optional COM arguments are plain optional
// object parameters; where a caller passes them by ref, a ref overload stands beside them. Indexed
// COM properties (Information[...], Dialogs[...]) are properties returning an object with an indexer.
// The in-memory Word that implements them is in ../StandIn.
namespace Microsoft.Office.Interop.Word
{
    using System.Collections;
    using Microsoft.Office.Core;

    // Application

    public interface _Application
    {
        Application Application { get; }

        Documents Documents { get; }

        Document ActiveDocument { get; }

        Window ActiveWindow { get; }

        Selection Selection { get; }

        Options Options { get; }

        Dialogs Dialogs { get; }

        CommandBars CommandBars { get; }

        string Caption { get; set; }

        string StatusBar { get; set; }

        bool ScreenUpdating { get; set; }

        bool DisplayStatusBar { get; set; }

        WdAlertLevel DisplayAlerts { get; set; }

        bool Visible { get; set; }

        bool CheckLanguage { get; set; }

        AutoCorrect AutoCorrect { get; }

        void Activate();

        float PointsToPixels(float Points, object fVertical = null);

        void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
    }

    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);

    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);

    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);

    public delegate void ApplicationEvents4_WindowBeforeRightClickEventHandler(Selection Sel, ref bool Cancel);

    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);

    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;

        event ApplicationEvents4_NewDocumentEventHandler NewDocument;

        event ApplicationEvents4_WindowActivateEventHandler WindowActivate;

        event ApplicationEvents4_WindowBeforeRightClickEventHandler WindowBeforeRightClick;

        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    public interface Application : _Application, ApplicationEvents4_Event
    {
    }

    public interface Options
    {
        bool Pagination { get; set; }

        bool CheckGrammarAsYouType { get; set; }

        bool CheckSpellingAsYouType { get; set; }
    }

    public interface AutoCorrect
    {
        bool CorrectCapsLock { get; set; }

        bool CorrectDays { get; set; }

        bool CorrectHangulAndAlphabet { get; set; }

        bool CorrectInitialCaps { get; set; }

        bool CorrectKeyboardSetting { get; set; }

        bool CorrectSentenceCaps { get; set; }

        bool CorrectTableCells { get; set; }
    }

    public interface Dialogs : IEnumerable
    {
        Dialog this[WdWordDialog Index] { get; }
    }

    public interface Dialog
    {
        int Show(object TimeOut = null);
    }

    // Documents

    public interface Documents : IEnumerable
    {
        int Count { get; }

        Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null);

        /// <summary>
        /// Open takes only the first four of Word's optional arguments here. Word's Open also takes
        /// passwords, format, encoding and more.
        /// </summary>
        Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null);
    }

    public interface _Document
    {
        Application Application { get; }

        string Name { get; }

        string FullName { get; }

        bool Saved { get; set; }

        bool TrackRevisions { get; set; }

        bool ShowRevisions { get; set; }

        WdProtectionType ProtectionType { get; }

        Window ActiveWindow { get; }

        Bookmarks Bookmarks { get; }

        ContentControls ContentControls { get; }

        CustomXMLParts CustomXMLParts { get; }

        Characters Characters { get; }

        Range Content { get; }

        Range Range(object Start = null, object End = null);

        Range Range(ref object Start, ref object End);

        void Activate();

        void Save();

        /// <summary>
        /// SaveAs2 takes only the file name here. Word's SaveAs2 also takes the file format,
        /// passwords, encoding and other options.
        /// </summary>
        void SaveAs2(object FileName = null);

        void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);

        void Protect(WdProtectionType Type, object NoReset = null, object Password = null, object UseIRM = null, object EnforceStyleLock = null);

        void Unprotect(object Password = null);

        void UndoClear();

        void PrintPreview();

        void ClosePrintPreview();
    }

    public delegate void DocumentEvents2_CloseEventHandler();

    public delegate void DocumentEvents2_ContentControlAfterAddEventHandler(ContentControl NewContentControl, bool InUndoRedo);

    public interface DocumentEvents2_Event
    {
        /// <summary>Raised when the document closes (the VSTO document's CloseEvent and Shutdown follow it).</summary>
        event DocumentEvents2_CloseEventHandler Close;

        event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
    }

    public interface Document : _Document, DocumentEvents2_Event
    {
    }

    public interface Window
    {
        string Caption { get; set; }

        int Hwnd { get; }

        View View { get; }

        Pane ActivePane { get; }

        void SetFocus();

        void ScrollIntoView(object obj, object Start = null);

        void ScrollIntoView(object obj, ref object Start);
    }

    public interface Pane
    {
        View View { get; }
    }

    public interface View
    {
        WdRevisionsView RevisionsView { get; set; }

        WdRevisionsMode RevisionsMode { get; set; }

        bool ShowRevisionsAndComments { get; set; }

        int ShadeEditableRanges { get; set; }

        WdSeekView SeekView { get; set; }
    }

    // Ranges and selection

    public interface Range
    {
        Application Application { get; }

        Document Document { get; }

        int Start { get; set; }

        int End { get; set; }

        string Text { get; set; }

        Range Duplicate { get; }

        WdStoryType StoryType { get; }

        Bookmarks Bookmarks { get; }

        ContentControls ContentControls { get; }

        ContentControl ParentContentControl { get; }

        Paragraphs Paragraphs { get; }

        Tables Tables { get; }

        Rows Rows { get; }

        Columns Columns { get; }

        Cells Cells { get; }

        Characters Characters { get; }

        Revisions Revisions { get; }

        Editors Editors { get; }

        Font Font { get; set; }

        ParagraphFormat ParagraphFormat { get; set; }

        WdColorIndex HighlightColorIndex { get; set; }

        PageSetup PageSetup { get; }

        RangeInformation Information { get; }

        string WordOpenXML { get; }

        void SetRange(int Start, int End);

        void Select();

        void Collapse(object Direction = null);

        void Collapse(ref object Direction);

        int Move(object Unit = null, object Count = null);

        int Move(ref object Unit, ref object Count);

        int MoveStart(object Unit = null, object Count = null);

        int MoveEnd(object Unit = null, object Count = null);

        bool InRange(Range Range);

        void InsertAfter(string Text);

        int Delete(object Unit = null, object Count = null);

        void InsertXML(string XML, object Transform = null);

        void InsertParagraphAfter();

        Range Next(object Unit = null, object Count = null);

        void Paste();

        Find Find { get; }
    }

    public interface Find
    {
        /// <summary>
        /// Execute takes only the first eleven of Word's arguments here. Word's Execute also takes
        /// MatchKashida, MatchDiacritics, MatchAlefHamza and MatchControl.
        /// </summary>
        bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null, object Replace = null);
    }

    /// <summary>Range.Information[...], an indexed property in the interop assembly.</summary>
    public interface RangeInformation
    {
        dynamic this[WdInformation Type] { get; }
    }

    public interface Selection
    {
        Application Application { get; }

        WdSelectionType Type { get; }

        WdStoryType StoryType { get; }

        int Start { get; set; }

        int End { get; set; }

        string Text { get; set; }

        Range Range { get; }

        Tables Tables { get; }

        Rows Rows { get; }

        Columns Columns { get; }

        Cells Cells { get; }

        void SetRange(int Start, int End);

        void Collapse(object Direction = null);

        void Collapse(ref object Direction);

        int Delete(object Unit = null, object Count = null);

        void InsertRowsAbove(ref object NumRows);

        void InsertRowsBelow(ref object NumRows);

        void InsertColumns();

        void InsertColumnsRight();
    }

    public interface Characters : IEnumerable
    {
        int Count { get; }

        Range this[int Index] { get; }
    }

    public interface Font
    {
        string Name { get; set; }

        float Size { get; set; }

        int Hidden { get; set; }

        int Superscript { get; set; }
    }

    public interface ParagraphFormat
    {
        float SpaceAfter { get; set; }

        int SpaceAfterAuto { get; set; }

        float SpaceBefore { get; set; }

        int SpaceBeforeAuto { get; set; }

        int KeepTogether { get; set; }

        int KeepWithNext { get; set; }
    }

    public interface PageSetup
    {
        float PageHeight { get; set; }

        float TopMargin { get; set; }

        float BottomMargin { get; set; }

        float LeftMargin { get; set; }
    }

    // Paragraphs

    public interface Paragraphs : IEnumerable
    {
        int Count { get; }

        Paragraph this[int Index] { get; }

        Paragraph Last { get; }

        Paragraph Add(object Range = null);
    }

    public interface Paragraph
    {
        Range Range { get; }

        ParagraphFormat Format { get; set; }

        Paragraph Next(object Count = null);
    }

    // Tables

    public interface Tables : IEnumerable
    {
        int Count { get; }

        Table this[int Index] { get; }
    }

    public interface Table
    {
        Range Range { get; }

        Rows Rows { get; }

        Columns Columns { get; }

        bool AllowAutoFit { get; set; }

        Cell Cell(int Row, int Column);

        void Select();

        void Delete();

        void AutoFitBehavior(WdAutoFitBehavior Behavior);

        Table Split(object BeforeRow);
    }

    public interface Rows : IEnumerable
    {
        int Count { get; }

        Row this[int Index] { get; }

        WdRowAlignment Alignment { get; set; }

        Row Add(object BeforeRow = null);

        void Delete();
    }

    public interface Row
    {
        int Index { get; }

        bool IsFirst { get; }

        bool IsLast { get; }

        Range Range { get; }

        Cells Cells { get; }

        Row Next { get; }

        Row Previous { get; }

        Borders Borders { get; }

        void SetHeight(float RowHeight, WdRowHeightRule HeightRule);
    }

    public interface Columns : IEnumerable
    {
        int Count { get; }

        Column this[int Index] { get; }

        void Delete();
    }

    public interface Column
    {
        Cells Cells { get; }
    }

    public interface Cells : IEnumerable
    {
        int Count { get; }

        Cell this[int Index] { get; }
    }

    public interface Cell
    {
        int RowIndex { get; }

        int ColumnIndex { get; }

        Row Row { get; }

        Column Column { get; }

        Range Range { get; }

        Cell Next { get; }

        Cell Previous { get; }

        float Width { get; set; }
    }

    public interface Borders
    {
        WdLineStyle InsideLineStyle { get; set; }

        WdLineStyle OutsideLineStyle { get; set; }
    }

    // Bookmarks, content controls, revisions, editors

    public interface Bookmarks : IEnumerable
    {
        int Count { get; }

        bool ShowHidden { get; set; }

        Bookmark this[object Index] { get; }

        Bookmark Add(string Name, object Range = null);

        Bookmark Add(string Name, ref object Range);

        bool Exists(string Name);
    }

    public interface Bookmark
    {
        string Name { get; }

        int Start { get; set; }

        int End { get; set; }

        Range Range { get; }

        void Delete();
    }

    public interface ContentControls : IEnumerable
    {
        int Count { get; }

        ContentControl Add(WdContentControlType Type, ref object Range);
    }

    public interface ContentControl
    {
        string ID { get; }

        string Tag { get; set; }

        string Title { get; set; }

        bool LockContents { get; set; }

        bool LockContentControl { get; set; }

        bool Temporary { get; set; }

        Range Range { get; }

        ContentControl ParentContentControl { get; }

        void Delete(bool DeleteContents = false);
    }

    public interface Revisions : IEnumerable
    {
        int Count { get; }

        Revision this[int Index] { get; }
    }

    public interface Revision
    {
        WdRevisionType Type { get; }

        Range Range { get; }
    }

    public interface Editors : IEnumerable
    {
        int Count { get; }

        Editor Item(object Index);

        Editor Add(object EditorID);
    }

    public interface Editor
    {
        void Delete();
    }

    // Enums (values as the callers compare and store them)

    public enum WdUnits
    {
        wdCharacter = 1,
        wdWord = 2,
        wdParagraph = 4
    }

    public enum WdSelectionType
    {
        wdSelectionIP = 1,
        wdSelectionNormal = 2,
        wdSelectionColumn = 5,
        wdSelectionRow = 6
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }

    public enum WdRevisionsView
    {
        wdRevisionsViewFinal = 0,
        wdRevisionsViewOriginal = 1
    }

    public enum WdRevisionsMode
    {
        wdBalloonRevisions = 0,
        wdInLineRevisions = 1
    }

    public enum WdRevisionType
    {
        wdRevisionInsert = 1,
        wdRevisionDelete = 2
    }

    public enum WdEditorType
    {
        wdEditorEveryone = -1
    }

    public enum WdColorIndex
    {
        wdNoHighlight = 0,
        wdBrightGreen = 4
    }

    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyReading = 3
    }

    public enum WdInformation
    {
        wdActiveEndPageNumber = 3,
        wdHorizontalPositionRelativeToPage = 5,
        wdVerticalPositionRelativeToPage = 6
    }

    public enum WdStoryType
    {
        wdMainTextStory = 1,
        wdEvenPagesHeaderStory = 6,
        wdPrimaryHeaderStory = 7,
        wdEvenPagesFooterStory = 8,
        wdPrimaryFooterStory = 9,
        wdFirstPageHeaderStory = 10,
        wdFirstPageFooterStory = 11
    }

    public enum WdLineStyle
    {
        wdLineStyleNone = 0,
        wdLineStyleSingle = 1
    }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0
    }

    public enum WdAutoFitBehavior
    {
        wdAutoFitWindow = 2
    }

    public enum WdWordDialog
    {
        wdDialogFilePrint = 88
    }

    public enum WdSeekView
    {
        wdSeekMainDocument = 0
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0
    }

    public enum WdRowHeightRule
    {
        wdRowHeightExactly = 2
    }

    /// <summary>
    /// This enum names no values here. Word's WdRowAlignment has left, center and right.
    /// </summary>
    public enum WdRowAlignment
    {
    }

    public enum WdAlertLevel
    {
        wdAlertsNone = 0,
        wdAlertsAll = -1
    }
}
