// Stand-in for the Excel interop types (Microsoft.Office.Interop.Excel): plain interfaces, delegates
// and enums with only the members the add-ins call. Values that Excel returns as VARIANT are typed
// dynamic, as the embedded interop types give them to the callers. Excel's parameterized properties
// (Range.Address[...], Worksheet.Range[...], Range.End[...] ...) are properties of the small
// IndexedProperty type, whose indexer takes the same arguments. The in-memory Excel that implements
// them is in StandIn/.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Core;

    /// <summary>A parameterized property read with indexer syntax, such as Range.Address[...].</summary>
    public sealed class IndexedProperty<T>
    {
        private readonly Func<object[], T> get;

        public IndexedProperty(Func<object[], T> get)
        {
            this.get = get;
        }

        /// <summary>
        /// Omitted arguments reach the getter as null, where COM interop passes Type.Missing.
        /// </summary>
        public T this[object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null]
            => get(new[] { Arg1, Arg2, Arg3, Arg4, Arg5 });
    }

    // Application

    public interface _Application
    {
        Application Application { get; }

        Workbook ActiveWorkbook { get; }

        dynamic ActiveSheet { get; }

        Window ActiveWindow { get; }

        dynamic Selection { get; }

        Workbooks Workbooks { get; }

        Windows Windows { get; }

        CommandBars CommandBars { get; }

        XlCalculation Calculation { get; set; }

        bool EnableEvents { get; set; }

        bool ScreenUpdating { get; set; }

        bool DisplayAlerts { get; set; }

        XlMousePointer Cursor { get; set; }

        bool Ready { get; }

        int Hwnd { get; }

        int DefaultSheetDirection { get; set; }

        IndexedProperty<dynamic> International { get; }

        Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null);

        void Undo();

        void OnUndo(string Text, string Procedure);

        void Quit();
    }

    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);

    public delegate void AppEvents_SheetActivateEventHandler(object Sh);

    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);

    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);

    public interface AppEvents_Event
    {
        event AppEvents_NewWorkbookEventHandler NewWorkbook;

        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        event AppEvents_SheetActivateEventHandler SheetActivate;

        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        event AppEvents_SheetChangeEventHandler SheetChange;

        event AppEvents_WindowActivateEventHandler WindowActivate;
    }

    /// <summary>Excel's application; <c>new Application()</c> starts another in-memory Excel.</summary>
    [ComImport]
    [Guid("5C0F0B9E-3D36-4E58-9B8F-4C1B7E2A6A01")]
    [CoClass(typeof(OfficeStandIn.Excel.ExcelApplication))]
    public interface Application : _Application, AppEvents_Event
    {
    }

    // Workbooks

    public interface Workbooks : IEnumerable
    {
        int Count { get; }

        Workbook this[object Index] { get; }

        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null);
    }

    public interface _Workbook
    {
        Application Application { get; }

        string Name { get; }

        string FullName { get; }

        Sheets Sheets { get; }

        Sheets Worksheets { get; }

        dynamic ActiveSheet { get; }

        Windows Windows { get; }

        dynamic CustomDocumentProperties { get; }

        dynamic BuiltinDocumentProperties { get; }

        CustomXMLParts CustomXMLParts { get; }

        bool Saved { get; set; }

        bool ReadOnly { get; }

        bool ProtectStructure { get; }

        bool Final { get; set; }

        void Activate();

        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Workbook : _Workbook
    {
    }

    // Sheets

    public interface Sheets : IEnumerable
    {
        int Count { get; }

        dynamic Parent { get; }

        dynamic this[object Index] { get; }

        dynamic Add(object Before = null, object After = null, object Count = null, object Type = null);

        void Copy(object Before = null, object After = null);

        void Move(object Before = null, object After = null);
    }

    public interface _Worksheet
    {
        Application Application { get; }

        dynamic Parent { get; }

        string Name { get; set; }

        int Index { get; }

        XlSheetVisibility Visible { get; set; }

        dynamic Next { get; }

        Range Cells { get; }

        Range Rows { get; }

        Range Columns { get; }

        Range UsedRange { get; }

        IndexedProperty<Range> Range { get; }

        CustomProperties CustomProperties { get; }

        AutoFilter AutoFilter { get; }

        bool ProtectContents { get; }

        bool DisplayPageBreaks { get; set; }

        dynamic Evaluate(object Name);

        void Activate();

        void Delete();
    }

    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);

    public interface DocEvents_Event
    {
        event DocEvents_SelectionChangeEventHandler SelectionChange;
    }

    public interface Worksheet : _Worksheet, DocEvents_Event
    {
    }

    public interface CustomProperties : IEnumerable
    {
        int Count { get; }

        CustomProperty this[object Index] { get; }

        CustomProperty Add(string Name, object Value);
    }

    public interface CustomProperty
    {
        string Name { get; set; }

        dynamic Value { get; set; }

        void Delete();
    }

    // Ranges

    public interface Range : IEnumerable
    {
        Application Application { get; }

        dynamic Parent { get; }

        Worksheet Worksheet { get; }

        dynamic this[object RowIndex, object ColumnIndex = null] { get; set; }

        int Row { get; }

        int Column { get; }

        int Count { get; }

        Range Cells { get; }

        Range Rows { get; }

        Range Columns { get; }

        Range EntireRow { get; }

        Range EntireColumn { get; }

        Areas Areas { get; }

        IndexedProperty<string> Address { get; }

        IndexedProperty<Range> End { get; }

        IndexedProperty<Range> Offset { get; }

        IndexedProperty<Range> Resize { get; }

        dynamic Value { get; set; }

        dynamic Value2 { get; set; }

        dynamic Formula { get; set; }

        dynamic FormulaArray { get; set; }

        dynamic NumberFormat { get; set; }

        dynamic HasFormula { get; }

        dynamic HasArray { get; }

        dynamic Hidden { get; set; }

        dynamic ColumnWidth { get; set; }

        dynamic IndentLevel { get; set; }

        Font Font { get; }

        Interior Interior { get; }

        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null);

        Range SpecialCells(XlCellType Type, object Value = null);

        dynamic Insert(object Shift = null, object CopyOrigin = null);

        dynamic Delete(object Shift = null);

        dynamic Clear();

        dynamic Select();

        dynamic AutoFit();

        dynamic FillDown();

        dynamic FillUp();

        dynamic FillLeft();

        dynamic FillRight();

        dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null);
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }

        Range this[int Index] { get; }
    }

    public interface Font
    {
        dynamic Bold { get; set; }

        dynamic Color { get; set; }
    }

    public interface Interior
    {
        dynamic Color { get; set; }

        dynamic ColorIndex { get; set; }
    }

    // Filters

    public interface AutoFilter
    {
        Range Range { get; }

        Filters Filters { get; }

        void ApplyFilter();

        void ShowAllData();
    }

    public interface Filters : IEnumerable
    {
        int Count { get; }

        Filter this[int Index] { get; }
    }

    public interface Filter
    {
        bool On { get; }

        dynamic Criteria1 { get; }

        dynamic Criteria2 { get; }

        XlAutoFilterOperator Operator { get; }
    }

    // Windows

    public interface Windows : IEnumerable
    {
        int Count { get; }

        Window this[object Index] { get; }
    }

    public interface Window
    {
        Application Application { get; }

        int Hwnd { get; }

        dynamic ActiveSheet { get; }

        Range RangeSelection { get; }

        Sheets SelectedSheets { get; }
    }

    // Enums

    public enum XlApplicationInternational
    {
        xlListSeparator = 5
    }

    public enum XlAutoFilterOperator
    {
        xlAnd = 1,
        xlOr = 2,
        xlTop10Items = 3,
        xlBottom10Items = 4,
        xlTop10Percent = 5,
        xlBottom10Percent = 6,
        xlFilterValues = 7,
        xlFilterCellColor = 8,
        xlFilterFontColor = 9,
        xlFilterIcon = 10,
        xlFilterDynamic = 11,
        xlFilterNoFill = 12,
        xlFilterAutomaticFontColor = 13,
        xlFilterNoIcon = 14
    }

    public enum XlCalculation
    {
        xlCalculationManual = -4135,
        xlCalculationAutomatic = -4105,
        xlCalculationSemiautomatic = 2
    }

    public enum XlCellType
    {
        xlCellTypeFormulas = -4123,
        xlCellTypeConstants = 2,
        xlCellTypeBlanks = 4,
        xlCellTypeLastCell = 11,
        xlCellTypeVisible = 12
    }

    public enum XlSpecialCellsValue
    {
        xlNumbers = 1,
        xlTextValues = 2,
        xlLogical = 4,
        xlErrors = 16
    }

    public enum XlColorIndex
    {
        xlColorIndexAutomatic = -4105,
        xlColorIndexNone = -4142
    }

    public enum XlDeleteShiftDirection
    {
        xlShiftUp = -4162,
        xlShiftToLeft = -4159
    }

    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121,
        xlShiftToRight = -4161
    }

    public enum XlInsertFormatOrigin
    {
        xlFormatFromLeftOrAbove = 0,
        xlFormatFromRightOrBelow = 1
    }

    public enum XlDirection
    {
        xlUp = -4162,
        xlDown = -4121,
        xlToLeft = -4159,
        xlToRight = -4161
    }

    public enum XlFindLookIn
    {
        xlFormulas = -4123,
        xlComments = -4144,
        xlValues = -4163
    }

    public enum XlLookAt
    {
        xlWhole = 1,
        xlPart = 2
    }

    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2
    }

    public enum XlMousePointer
    {
        xlDefault = -4143,
        xlWait = 2,
        xlNorthwestArrow = 1,
        xlIBeam = 3
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }
}
