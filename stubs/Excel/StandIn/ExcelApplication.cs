// Plain in-memory stand-in of Excel's application (workbooks, windows, selection, settings and the
// application events the add-ins subscribe to). Members are public so that late-bound (dynamic)
// calls of the add-ins find them.
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;

    public partial class ExcelApplication : Application
    {
        private readonly HostWindow window;

        internal readonly List<ExcelWorkbook> OpenBooks = new List<ExcelWorkbook>();
        private ExcelWorkbook activeWorkbook;
        private int newBookCount;

        public ExcelApplication()
        {
            Workbooks = new ExcelWorkbooks(this);
            CommandBars = new CommandBarCollection(this);
            window = new HostWindow(() => "Excel");
            International = new IndexedProperty<dynamic>(a => GetInternational(a[0]));
        }

        public event AppEvents_NewWorkbookEventHandler NewWorkbook;

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        public event AppEvents_SheetActivateEventHandler SheetActivate;

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        public event AppEvents_SheetChangeEventHandler SheetChange;

        public event AppEvents_WindowActivateEventHandler WindowActivate;

        public Application Application => this;

        public Workbook ActiveWorkbook => activeWorkbook;

        public dynamic ActiveSheet => activeWorkbook?.ActiveSheet;

        public Window ActiveWindow => activeWorkbook?.Window;

        public Range ActiveCell => activeWorkbook?.Window.ActiveCell;

        public dynamic Selection => activeWorkbook?.Window.RangeSelection;

        public Workbooks Workbooks { get; }

        public Sheets Worksheets => activeWorkbook?.Worksheets;

        public Windows Windows => new ExcelWindows(OpenBooks.Select(b => b.Window));

        public CommandBars CommandBars { get; }

        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        public bool EnableEvents { get; set; } = true;

        public bool ScreenUpdating { get; set; } = true;

        public bool DisplayAlerts { get; set; } = true;

        public dynamic StatusBar { get; set; } = false;

        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;

        public bool Ready => true;

        /// <summary>The handle of a hidden WinForms window (made when first asked for), so that the add-ins' forms can have it as their owner.</summary>
        public int Hwnd => window.Handle;

        public string Version => "16.0";

        /// <summary>xlLTR (-5003), left to right.</summary>
        public int DefaultSheetDirection { get; set; } = -5003;

        public IndexedProperty<dynamic> International { get; }

        /// <summary>Raised when the workbooks, the active sheet or a sheet's cells change (for a host's view).</summary>
        public event EventHandler Changed;

        /// <summary>Raised when Quit has closed the workbooks: Excel ends (for a host).</summary>
        public event EventHandler Quitted;

        public Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null)
        {
            var ranges = new[] { Arg1, Arg2, Arg3 as Range, Arg4 as Range }.Where(r => r != null).Cast<ExcelRange>().ToList();
            ExcelWorksheet sheet = ranges[0].Sheet;
            if (ranges.Any(r => r.Sheet != sheet))
            {
                throw ExcelRange.Error("Union needs ranges on one sheet.");
            }

            return new ExcelRange(sheet, ranges.SelectMany(r => r.AreaList));
        }

        /// <summary>
        /// Undo does nothing in this stub, unlike Excel, which reverses the last action taken in
        /// its user interface.
        /// </summary>
        public void Undo()
        {
        }

        public void OnUndo(string Text, string Procedure)
        {
        }

        public void Quit()
        {
            // Every workbook is closed here without saving and without a prompt, unlike Excel,
            // which asks whether to save changed workbooks unless DisplayAlerts is off.
            foreach (ExcelWorkbook book in OpenBooks.ToList())
            {
                book.Close(false);
            }

            window.Destroy();
            Quitted?.Invoke(this, EventArgs.Empty);
        }

        internal ExcelWorkbook CreateWorkbook()
        {
            var book = new ExcelWorkbook(this, "Book" + (++newBookCount), null);
            var sheet = new ExcelWorksheet(book, "Sheet1");
            book.SheetList.Add(sheet);
            book.SetActiveSheetQuietly(sheet);
            OpenBooks.Add(book);
            RaiseEvent(() => NewWorkbook?.Invoke(book));
            Activate(book);
            return book;
        }

        internal ExcelWorkbook OpenWorkbook(string fileName, bool readOnly)
        {
            string fullName = Path.GetFullPath(fileName);
            ExcelWorkbook open = OpenBooks.FirstOrDefault(b => string.Equals(b.FullName, fullName, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                Activate(open);
                return open;
            }

            var book = new ExcelWorkbook(this, Path.GetFileName(fullName), fullName) { IsReadOnly = readOnly };
            WorkbookFile.Load(book, fullName);
            OpenBooks.Add(book);
            RaiseEvent(() => WorkbookOpen?.Invoke(book));
            Activate(book);
            return book;
        }

        internal void Activate(ExcelWorkbook book)
        {
            if (activeWorkbook == book)
            {
                return;
            }

            ExcelWorkbook previous = activeWorkbook;
            if (previous != null)
            {
                RaiseEvent(() => WorkbookDeactivate?.Invoke(previous));
            }

            activeWorkbook = book;
            if (book != null)
            {
                RaiseEvent(() => WorkbookActivate?.Invoke(book));
                RaiseEvent(() => WindowActivate?.Invoke(book, book.Window));
            }

            OnChanged();
        }

        internal bool BeforeClose(ExcelWorkbook book)
        {
            bool cancel = false;
            RaiseEvent(() => WorkbookBeforeClose?.Invoke(book, ref cancel));
            return !cancel;
        }

        internal void Closed(ExcelWorkbook book)
        {
            OpenBooks.Remove(book);
            if (activeWorkbook == book)
            {
                RaiseEvent(() => WorkbookDeactivate?.Invoke(book));
                activeWorkbook = null;
                Activate(OpenBooks.LastOrDefault());
            }

            OnChanged();
        }

        internal bool BeforeSave(ExcelWorkbook book, bool saveAsUI)
        {
            bool cancel = false;
            RaiseEvent(() => WorkbookBeforeSave?.Invoke(book, saveAsUI, ref cancel));
            return !cancel;
        }

        internal void AfterSave(ExcelWorkbook book, bool success) => RaiseEvent(() => WorkbookAfterSave?.Invoke(book, success));

        internal void OnSheetActivate(ExcelWorksheet sheet)
        {
            RaiseEvent(() => SheetActivate?.Invoke(sheet));
            OnChanged();
        }

        internal void OnSelectionChange(ExcelWorksheet sheet, ExcelRange target)
        {
            RaiseEvent(() => SheetSelectionChange?.Invoke(sheet, target));
            RaiseEvent(() => sheet.OnSelectionChange(target));
            OnChanged();
        }

        internal void OnSheetChange(ExcelWorksheet sheet, ExcelRange target)
        {
            RaiseEvent(() => SheetChange?.Invoke(sheet, target));
            OnChanged();
        }

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        private void RaiseEvent(System.Action raise)
        {
            if (EnableEvents)
            {
                raise();
            }
        }

        private static object GetInternational(object index)
        {
            // Only xlListSeparator gives a value in this stub; every other index gives null,
            // unlike Excel, which returns a setting for each index.
            return (XlApplicationInternational)Convert.ToInt32(index) == XlApplicationInternational.xlListSeparator
                ? CultureInfo.CurrentCulture.TextInfo.ListSeparator
                : null;
        }
    }

    public class ExcelWorkbooks : Workbooks
    {
        private readonly ExcelApplication application;

        internal ExcelWorkbooks(ExcelApplication application)
        {
            this.application = application;
        }

        public int Count => application.OpenBooks.Count;

        /// <summary>Index is a workbook name or a 1-based position.</summary>
        public Workbook this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return application.OpenBooks.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                        ?? throw ExcelRange.Error("No open workbook is named '" + name + "'.");
                }

                return application.OpenBooks[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Template is ignored here, so the new book always has one sheet; Excel bases the workbook
        /// on the template file or sheet type given.
        /// </summary>
        public Workbook Add(object Template = null) => application.CreateWorkbook();

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null)
        {
            // UpdateLinks, Format and Password are ignored here; Excel uses Password to open a
            // protected workbook.
            return application.OpenWorkbook(Filename, ReadOnly is bool readOnly && readOnly);
        }

        public IEnumerator GetEnumerator() => application.OpenBooks.ToList().GetEnumerator();
    }

    public class ExcelWindows : Windows
    {
        private readonly List<ExcelWindow> windows;

        internal ExcelWindows(IEnumerable<ExcelWindow> windows)
        {
            this.windows = windows.ToList();
        }

        public int Count => windows.Count;

        /// <summary>Index is a 1-based position or a caption.</summary>
        public Window this[object Index] => Index is string caption
            ? windows.First(w => w.Caption == caption)
            : windows[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => windows.GetEnumerator();
    }

    /// <summary>
    /// The one window of a workbook: its active sheet, selected sheets and selection. Its handle is that
    /// of a hidden WinForms window, made when the handle is first asked for, so that the add-ins' forms
    /// can have it as their owner; the window is destroyed when the workbook closes.
    /// </summary>
    public class ExcelWindow : Window
    {
        private readonly ExcelWorkbook workbook;
        private readonly HostWindow window;

        internal ExcelWindow(ExcelWorkbook workbook)
        {
            this.workbook = workbook;
            window = new HostWindow(() => workbook.Name);
        }

        public Application Application => workbook.Application;

        public int Hwnd => window.Handle;

        public string Caption => workbook.Name;

        public dynamic ActiveSheet => workbook.ActiveSheet;

        public Range ActiveCell => workbook.ActiveWorksheet?.SelectionRange?.CellAt(1, 1);

        public Range RangeSelection => workbook.ActiveWorksheet?.SelectionRange;

        public Sheets SelectedSheets => new ExcelSheets(workbook, workbook.SelectedSheets);

        public void Activate() => workbook.Activate();

        internal void Destroy() => window.Destroy();
    }
}
