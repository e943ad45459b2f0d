// Plain in-memory stand-in of an Excel workbook: its sheets, names, document properties, custom XML
// parts and window, opened from and saved to .xlsx files (WorkbookFile).
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;

    public class ExcelWorkbook : Workbook
    {
        internal readonly List<ExcelWorksheet> SheetList = new List<ExcelWorksheet>();
        internal readonly List<ExcelName> NameList = new List<ExcelName>();
        private ExcelWorksheet activeSheet;

        internal ExcelWorkbook(ExcelApplication application, string name, string fullName)
        {
            App = application;
            Name = name;
            FullName = fullName ?? name;
            Window = new ExcelWindow(this);
            CustomDocumentProperties = new PropertyCollection(application);
            BuiltinDocumentProperties = new PropertyCollection(application);
            BuiltinDocumentProperties.Add("Creation Date", false, MsoDocProperties.msoPropertyTypeDate, DateTime.Now);
            BuiltinDocumentProperties.Add("Category", false, MsoDocProperties.msoPropertyTypeString, string.Empty);
            CustomXMLParts = new XmlPartCollection(application);
        }

        internal ExcelApplication App { get; }

        internal ExcelWindow Window { get; }

        internal ExcelWorksheet ActiveWorksheet => activeSheet;

        /// <summary>
        /// At most the active sheet counts as selected here, while Excel can have several sheets
        /// selected as a group.
        /// </summary>
        internal List<ExcelWorksheet> SelectedSheets => activeSheet == null ? new List<ExcelWorksheet>() : new List<ExcelWorksheet> { activeSheet };

        public Application Application => App;

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public string Path => FullName == Name ? string.Empty : System.IO.Path.GetDirectoryName(FullName);

        public Sheets Sheets => new ExcelSheets(this, SheetList);

        public Sheets Worksheets => Sheets;

        public dynamic ActiveSheet => activeSheet;

        public ExcelNames Names => new ExcelNames(this, null);

        public Windows Windows => new ExcelWindows(new[] { Window });

        public PropertyCollection CustomDocumentProperties { get; }

        dynamic _Workbook.CustomDocumentProperties => CustomDocumentProperties;

        public PropertyCollection BuiltinDocumentProperties { get; }

        dynamic _Workbook.BuiltinDocumentProperties => BuiltinDocumentProperties;

        public XmlPartCollection CustomXMLParts { get; }

        CustomXMLParts _Workbook.CustomXMLParts => CustomXMLParts;

        public bool Saved { get; set; } = true;

        public bool ReadOnly => IsReadOnly;

        internal bool IsReadOnly { get; set; }

        public bool ProtectStructure { get; set; }

        /// <summary>Marked as final (read only by intent).</summary>
        public bool Final { get; set; }

        public void Activate() => App.Activate(this);

        public void Save()
        {
            if (FullName == Name)
            {
                throw ExcelRange.Error("The workbook " + Name + " has no file yet; use SaveAs.");
            }

            SaveTo(FullName, false);
        }

        public void SaveAs(object Filename = null)
        {
            SaveTo(System.IO.Path.GetFullPath(Convert.ToString(Filename)), true);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (!App.BeforeClose(this))
            {
                return;
            }

            // Without SaveChanges, changes are dropped silently in this stub, unlike Excel, which
            // asks the user whether to save them.
            if (SaveChanges is bool save && save)
            {
                if (Filename != null)
                {
                    SaveAs(Filename);
                }
                else
                {
                    Save();
                }
            }

            App.Closed(this);
            Window.Destroy();
        }

        internal void SaveTo(string fullName, bool saveAs)
        {
            if (!App.BeforeSave(this, saveAs))
            {
                return;
            }

            try
            {
                if (BuiltinDocumentProperties.Get("Last Save Time") == null)
                {
                    BuiltinDocumentProperties.Add("Last Save Time", false, MsoDocProperties.msoPropertyTypeDate, DateTime.Now);
                }
                else
                {
                    BuiltinDocumentProperties["Last Save Time"].Value = DateTime.Now;
                }

                WorkbookFile.Save(this, fullName);
                FullName = fullName;
                Name = System.IO.Path.GetFileName(fullName);
                Saved = true;
            }
            catch
            {
                App.AfterSave(this, false);
                throw;
            }

            App.AfterSave(this, true);
        }

        internal ExcelWorksheet AddSheet(ExcelWorksheet before, ExcelWorksheet after, string name = null)
        {
            var sheet = new ExcelWorksheet(this, name ?? NewSheetName());
            // With neither, the new sheet goes before the active sheet, as in Excel.
            int index = before != null ? SheetList.IndexOf(before) : after != null ? SheetList.IndexOf(after) + 1
                : activeSheet != null ? SheetList.IndexOf(activeSheet) : SheetList.Count;
            SheetList.Insert(index, sheet);
            Saved = false;
            SetActiveSheet(sheet);
            return sheet;
        }

        internal string NewSheetName()
        {
            int i = SheetList.Count + 1;
            while (SheetList.Any(s => string.Equals(s.Name, "Sheet" + i, StringComparison.OrdinalIgnoreCase)))
            {
                i++;
            }

            return "Sheet" + i;
        }

        internal string UniqueSheetName(string name)
        {
            if (!SheetList.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return name;
            }

            int i = 2;
            while (SheetList.Any(s => string.Equals(s.Name, name + " (" + i + ")", StringComparison.OrdinalIgnoreCase)))
            {
                i++;
            }

            return name + " (" + i + ")";
        }

        internal void SetActiveSheet(ExcelWorksheet sheet)
        {
            if (activeSheet == sheet)
            {
                return;
            }

            activeSheet = sheet;
            if (sheet != null)
            {
                App.Activate(this);
                App.OnSheetActivate(sheet);
            }
        }

        internal void SetActiveSheetQuietly(ExcelWorksheet sheet) => activeSheet = sheet;

        internal void RemoveSheet(ExcelWorksheet sheet)
        {
            int index = SheetList.IndexOf(sheet);
            SheetList.Remove(sheet);
            NameList.RemoveAll(n => n.Scope == sheet);
            Saved = false;
            if (activeSheet == sheet)
            {
                activeSheet = null;
                SetActiveSheet(SheetList.Where(s => s.Visible == XlSheetVisibility.xlSheetVisible)
                    .OrderBy(s => Math.Abs(SheetList.IndexOf(s) - index)).FirstOrDefault());
            }
        }
    }

    /// <summary>A list of sheets: all sheets of a workbook, or a selection of them (copied or moved together).</summary>
    public class ExcelSheets : Sheets
    {
        private readonly ExcelWorkbook workbook;
        private readonly List<ExcelWorksheet> sheets;

        internal ExcelSheets(ExcelWorkbook workbook, List<ExcelWorksheet> sheets)
        {
            this.workbook = workbook;
            this.sheets = sheets;
        }

        public int Count => sheets.Count;

        public dynamic Parent => workbook;

        /// <summary>Index is a sheet name, a 1-based position, or an array of names or positions.</summary>
        public dynamic this[object Index]
        {
            get
            {
                if (Index is Array array)
                {
                    return new ExcelSheets(workbook, array.Cast<object>().Select(Find).ToList());
                }

                return Find(Index);
            }
        }

        /// <summary>
        /// Type is ignored, so this stub only ever adds worksheets, while Excel can also add chart
        /// sheets through it.
        /// </summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int count = Count == null || Count == System.Type.Missing ? 1 : Convert.ToInt32(Count);
            ExcelWorksheet sheet = null;
            for (int i = 0; i < count; i++)
            {
                sheet = workbook.AddSheet(Before as ExcelWorksheet, After as ExcelWorksheet);
            }

            return sheet;
        }

        /// <summary>Copies the sheets before or after a sheet; with neither, into a new workbook.</summary>
        public void Copy(object Before = null, object After = null) => CopyOrMove(Before, After, true);

        /// <summary>Moves the sheets before or after a sheet; with neither, into a new workbook.</summary>
        public void Move(object Before = null, object After = null) => CopyOrMove(Before, After, false);

        /// <summary>
        /// Only the first sheet is activated and Replace is ignored, whereas Excel selects every
        /// sheet of the collection as a group.
        /// </summary>
        public void Select(object Replace = null) => sheets.FirstOrDefault()?.Activate();

        public IEnumerator GetEnumerator() => sheets.ToList().GetEnumerator();

        private ExcelWorksheet Find(object index)
        {
            if (index is string name)
            {
                return sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? throw ExcelRange.Error("No sheet is named '" + name + "'.");
            }

            int position = Convert.ToInt32(index);
            if (position < 1 || position > sheets.Count)
            {
                throw ExcelRange.Error("No sheet has the index " + position + ".");
            }

            return sheets[position - 1];
        }

        private void CopyOrMove(object before, object after, bool copy)
        {
            var target = (before ?? after) as ExcelWorksheet;
            ExcelWorkbook targetBook = target?.Book ?? workbook.App.CreateWorkbookForSheets();
            List<ExcelWorksheet> moving = sheets.ToList();
            int insertAt = target == null ? targetBook.SheetList.Count : -1;

            var results = new List<ExcelWorksheet>();
            foreach (ExcelWorksheet source in moving)
            {
                ExcelWorksheet placed;
                if (copy || source.Book != targetBook)
                {
                    placed = source.CopyTo(targetBook, targetBook.UniqueSheetName(source.Name));
                    if (!copy)
                    {
                        source.Book.RemoveSheet(source);
                    }
                }
                else
                {
                    targetBook.SheetList.Remove(source);
                    placed = source;
                }

                results.Add(placed);
            }

            if (target != null)
            {
                insertAt = targetBook.SheetList.IndexOf(target) + (after != null ? 1 : 0);
            }

            targetBook.SheetList.InsertRange(Math.Min(insertAt, targetBook.SheetList.Count), results);
            targetBook.Saved = false;
            if (results.Count > 0)
            {
                results[0].Activate();
            }
        }
    }

    public partial class ExcelApplication
    {
        /// <summary>A new workbook without sheets, for sheets copied or moved out of their workbook.</summary>
        internal ExcelWorkbook CreateWorkbookForSheets()
        {
            var book = new ExcelWorkbook(this, "Book" + (++newBookCount), null);
            OpenBooks.Add(book);
            RaiseEvent(() => NewWorkbook?.Invoke(book));
            Activate(book);
            return book;
        }
    }
}
