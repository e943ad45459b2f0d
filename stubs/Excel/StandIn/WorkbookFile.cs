// Reads and writes the Excel stand-in's workbooks as .xlsx files through DocumentFormat.OpenXml:
// sheets (with their state, cells, formulas, number formats, hidden rows/columns, column widths,
// custom properties), defined names, built-in and custom document properties, custom XML parts.
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.CustomProperties;
    using DocumentFormat.OpenXml.CustomXmlDataProperties;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocumentFormat.OpenXml.VariantTypes;
    using XlSheetVisibility = Microsoft.Office.Interop.Excel.XlSheetVisibility;
    using OfficeStandIn;
    using XmlPart = OfficeStandIn.XmlPart;

    internal static class WorkbookFile
    {
        private const string CustomPropertyFormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

        public static void Save(ExcelWorkbook book, string fileName)
        {
            string temporary = fileName + ".saving";
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(temporary, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                var formats = new List<string>();
                var sheets = new Sheets();
                uint sheetId = 1;
                foreach (ExcelWorksheet sheet in book.SheetList)
                {
                    WorksheetPart sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    sheetPart.Worksheet = WriteSheet(sheet, sheetPart, formats);
                    var entry = new Sheet { Name = sheet.Name, SheetId = sheetId++, Id = workbookPart.GetIdOfPart(sheetPart) };
                    if (sheet.Visible == XlSheetVisibility.xlSheetHidden) entry.State = SheetStateValues.Hidden;
                    if (sheet.Visible == XlSheetVisibility.xlSheetVeryHidden) entry.State = SheetStateValues.VeryHidden;
                    sheets.Append(entry);
                }

                var workbook = new Workbook(sheets);
                if (book.NameList.Count > 0)
                {
                    workbook.Append(new DefinedNames(book.NameList.Select(n =>
                    {
                        var definedName = new DefinedName(n.RefersTo.TrimStart('=')) { Name = n.Name };
                        if (n.Scope != null) definedName.LocalSheetId = (uint)book.SheetList.IndexOf(n.Scope);
                        if (!n.Visible) definedName.Hidden = true;
                        return definedName;
                    })));
                }

                workbookPart.Workbook = workbook;
                WriteStyles(workbookPart, formats);
                WriteDocumentProperties(document, book);
                foreach (XmlPart part in book.CustomXMLParts.Cast<XmlPart>())
                {
                    CustomXmlPart xmlPart = workbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    using (var writer = new StreamWriter(xmlPart.GetStream(FileMode.Create), new UTF8Encoding(false)))
                    {
                        writer.Write(part.XML);
                    }

                    var properties = xmlPart.AddNewPart<CustomXmlPropertiesPart>();
                    properties.DataStoreItem = new DataStoreItem { ItemId = part.Id, SchemaReferences = new SchemaReferences() };
                }
            }

            File.Copy(temporary, fileName, true);
            File.Delete(temporary);
        }

        public static void Load(ExcelWorkbook book, string fileName)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                SharedStringItem[] strings = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().ToArray() ?? new SharedStringItem[0];
                Dictionary<uint, string> numberFormats = ReadNumberFormats(workbookPart);
                foreach (Sheet entry in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var sheet = new ExcelWorksheet(book, entry.Name);
                    book.SheetList.Add(sheet);
                    if (entry.State?.Value == SheetStateValues.Hidden) sheet.Visible = XlSheetVisibility.xlSheetHidden;
                    if (entry.State?.Value == SheetStateValues.VeryHidden) sheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                    ReadSheet(sheet, (WorksheetPart)workbookPart.GetPartById(entry.Id), strings, numberFormats);
                }

                foreach (DefinedName definedName in workbookPart.Workbook.DefinedNames?.Elements<DefinedName>() ?? Enumerable.Empty<DefinedName>())
                {
                    ExcelWorksheet scope = definedName.LocalSheetId != null ? book.SheetList[(int)definedName.LocalSheetId.Value] : null;
                    book.NameList.Add(new ExcelName(book, scope, definedName.Name, "=" + definedName.Text) { Visible = definedName.Hidden?.Value != true });
                }

                ReadDocumentProperties(document, book);
                foreach (CustomXmlPart xmlPart in workbookPart.CustomXmlParts)
                {
                    string xml;
                    using (var reader = new StreamReader(xmlPart.GetStream(FileMode.Open, FileAccess.Read)))
                    {
                        xml = reader.ReadToEnd();
                    }

                    string id = xmlPart.CustomXmlPropertiesPart?.DataStoreItem?.ItemId?.Value ?? Guid.NewGuid().ToString("B").ToUpperInvariant();
                    book.CustomXMLParts.AddPart(id, xml);
                }

                book.SetActiveSheetQuietly(book.SheetList.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible));
            }

            book.Saved = true;
        }

        private static Worksheet WriteSheet(ExcelWorksheet sheet, WorksheetPart sheetPart, List<string> formats)
        {
            var worksheet = new Worksheet();
            if (sheet.ColumnWidths.Count > 0 || sheet.HiddenColumns.Count > 0)
            {
                var columns = new Columns();
                foreach (int column in sheet.ColumnWidths.Keys.Union(sheet.HiddenColumns).OrderBy(c => c))
                {
                    var entry = new Column { Min = (uint)column, Max = (uint)column, Width = sheet.ColumnWidths.TryGetValue(column, out double width) ? width : ExcelWorksheet.DefaultColumnWidth, CustomWidth = true };
                    if (sheet.HiddenColumns.Contains(column)) entry.Hidden = true;
                    columns.Append(entry);
                }

                worksheet.Append(columns);
            }

            var sheetData = new SheetData();
            foreach (int rowNumber in sheet.CellMap.Keys.Select(k => k.Row).Union(sheet.HiddenRows).Distinct().OrderBy(r => r))
            {
                var row = new Row { RowIndex = (uint)rowNumber };
                if (sheet.HiddenRows.Contains(rowNumber)) row.Hidden = true;
                foreach (KeyValuePair<(int Row, int Column), CellData> entry in sheet.CellMap.Where(c => c.Key.Row == rowNumber).OrderBy(c => c.Key.Column))
                {
                    // Only the number format reaches the file. Bold, colors and indent are dropped
                    // on a round trip, unlike a file saved by Excel.
                    CellData data = entry.Value;
                    var cell = new Cell { CellReference = A1.ColumnName(entry.Key.Column) + rowNumber };
                    if (data.NumberFormat != null)
                    {
                        if (!formats.Contains(data.NumberFormat)) formats.Add(data.NumberFormat);
                        cell.StyleIndex = (uint)(formats.IndexOf(data.NumberFormat) + 1);
                    }

                    if (data.Formula != null)
                    {
                        cell.CellFormula = new CellFormula(data.Formula.Substring(1));
                        if (data.IsArray) cell.CellFormula.FormulaType = CellFormulaValues.Array;
                    }

                    switch (data.Value)
                    {
                        case null:
                            break;
                        case bool flag:
                            cell.DataType = CellValues.Boolean;
                            cell.CellValue = new CellValue(flag ? "1" : "0");
                            break;
                        case DateTime date:
                            cell.CellValue = new CellValue(date.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                            break;
                        case double number:
                            cell.CellValue = new CellValue(number.ToString("R", CultureInfo.InvariantCulture));
                            break;
                        default:
                            if (data.Formula != null)
                            {
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue(Convert.ToString(data.Value, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                // Text is written as inline strings rather than to a shared string
                                // table as Excel does. Excel reads both forms.
                                cell.DataType = CellValues.InlineString;
                                cell.InlineString = new InlineString(new Text(Convert.ToString(data.Value, CultureInfo.InvariantCulture)) { Space = SpaceProcessingModeValues.Preserve });
                            }

                            break;
                    }

                    row.Append(cell);
                }

                sheetData.Append(row);
            }

            worksheet.Append(sheetData);
            if (sheet.PropertyList.Count > 0)
            {
                var properties = new CustomProperties();
                foreach (ExcelCustomProperty property in sheet.PropertyList)
                {
                    CustomPropertyPart propertyPart = sheetPart.AddNewPart<CustomPropertyPart>("application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty", null);
                    using (Stream stream = propertyPart.GetStream(FileMode.Create))
                    {
                        byte[] bytes = Encoding.Unicode.GetBytes(property.ValueText ?? string.Empty);
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    properties.Append(new CustomProperty { Name = property.Name, Id = sheetPart.GetIdOfPart(propertyPart) });
                }

                worksheet.Append(properties);
            }

            return worksheet;
        }

        private static void ReadSheet(ExcelWorksheet sheet, WorksheetPart sheetPart, SharedStringItem[] strings, Dictionary<uint, string> numberFormats)
        {
            Worksheet worksheet = sheetPart.Worksheet;
            foreach (Column column in worksheet.Elements<Columns>().SelectMany(c => c.Elements<Column>()))
            {
                for (uint n = column.Min; n <= column.Max; n++)
                {
                    if (column.Width != null) sheet.ColumnWidths[(int)n] = column.Width.Value;
                    if (column.Hidden?.Value == true) sheet.HiddenColumns.Add((int)n);
                }
            }

            foreach (Row row in worksheet.GetFirstChild<SheetData>()?.Elements<Row>() ?? Enumerable.Empty<Row>())
            {
                if (row.Hidden?.Value == true) sheet.HiddenRows.Add((int)row.RowIndex.Value);
                foreach (Cell cell in row.Elements<Cell>())
                {
                    if (!A1.ParseCell(cell.CellReference, out int rowNumber, out int columnNumber))
                    {
                        continue;
                    }

                    CellData data = sheet.GetOrAddCell(rowNumber, columnNumber);
                    if (cell.CellFormula != null)
                    {
                        data.Formula = "=" + cell.CellFormula.Text;
                        data.IsArray = cell.CellFormula.FormulaType?.Value == CellFormulaValues.Array;
                    }

                    if (cell.StyleIndex != null && numberFormats.TryGetValue(cell.StyleIndex.Value, out string format))
                    {
                        data.NumberFormat = format;
                    }

                    string text = cell.CellValue?.Text;
                    CellValues type = cell.DataType?.Value ?? CellValues.Number;
                    if (type == CellValues.InlineString)
                    {
                        data.Value = cell.InlineString?.InnerText;
                    }
                    else if (text == null)
                    {
                    }
                    else if (type == CellValues.SharedString)
                    {
                        data.Value = strings[int.Parse(text, CultureInfo.InvariantCulture)].InnerText;
                    }
                    else if (type == CellValues.Boolean)
                    {
                        data.Value = text == "1";
                    }
                    else if (type == CellValues.Number)
                    {
                        // The number stays a double even under a date format, whereas Excel's
                        // Value gives a date for such a cell.
                        data.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        data.Value = text;
                    }
                }
            }

            foreach (CustomProperty property in worksheet.Elements<CustomProperties>().SelectMany(p => p.Elements<CustomProperty>()))
            {
                var part = (CustomPropertyPart)sheetPart.GetPartById(property.Id);
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(stream, Encoding.Unicode))
                {
                    sheet.PropertyList.Add(new ExcelCustomProperty(sheet, property.Name, reader.ReadToEnd()));
                }
            }
        }

        /// <summary>A style sheet whose cell format n (from 1) has the n-th number format.</summary>
        private static void WriteStyles(WorkbookPart workbookPart, List<string> formats)
        {
            var numberingFormats = new NumberingFormats();
            var cellFormats = new CellFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 });
            for (int i = 0; i < formats.Count; i++)
            {
                uint id = (uint)(164 + i);
                numberingFormats.Append(new NumberingFormat { NumberFormatId = id, FormatCode = formats[i] });
                cellFormats.Append(new CellFormat { NumberFormatId = id, FontId = 0, FillId = 0, BorderId = 0, ApplyNumberFormat = true });
            }

            var stylesheet = new Stylesheet();
            if (formats.Count > 0) stylesheet.Append(numberingFormats);
            stylesheet.Append(
                new Fonts(new Font()),
                new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
                new Borders(new Border()),
                cellFormats);
            workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = stylesheet;
        }

        private static Dictionary<uint, string> ReadNumberFormats(WorkbookPart workbookPart)
        {
            var result = new Dictionary<uint, string>();
            Stylesheet stylesheet = workbookPart.WorkbookStylesPart?.Stylesheet;
            if (stylesheet?.CellFormats == null)
            {
                return result;
            }

            Dictionary<uint, string> codes = stylesheet.NumberingFormats?.Elements<NumberingFormat>()
                .ToDictionary(f => f.NumberFormatId.Value, f => f.FormatCode.Value) ?? new Dictionary<uint, string>();
            uint index = 0;
            foreach (CellFormat format in stylesheet.CellFormats.Elements<CellFormat>())
            {
                // Built-in format ids below 164 have no numFmt entry, so cells using them get no
                // NumberFormat here. Excel would report the built-in format code for them.
                if (format.NumberFormatId != null && codes.TryGetValue(format.NumberFormatId.Value, out string code))
                {
                    result[index] = code;
                }

                index++;
            }

            return result;
        }

        private static void WriteDocumentProperties(SpreadsheetDocument document, ExcelWorkbook book)
        {
            document.PackageProperties.Created = book.BuiltinDocumentProperties.Get("Creation Date") as DateTime?;
            document.PackageProperties.Modified = book.BuiltinDocumentProperties.Get("Last Save Time") as DateTime?;
            document.PackageProperties.Category = book.BuiltinDocumentProperties.Get("Category") as string;

            if (book.CustomDocumentProperties.Count == 0)
            {
                return;
            }

            var properties = new Properties();
            int propertyId = 2;
            foreach (Property property in book.CustomDocumentProperties.Cast<Property>())
            {
                var entry = new CustomDocumentProperty { FormatId = CustomPropertyFormatId, PropertyId = propertyId++, Name = property.Name };
                object value = property.Value;
                switch (value)
                {
                    case bool flag: entry.VTBool = new VTBool(flag ? "true" : "false"); break;
                    case DateTime date: entry.VTFileTime = new VTFileTime(date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)); break;
                    case int number: entry.VTInt32 = new VTInt32(number.ToString(CultureInfo.InvariantCulture)); break;
                    case double number: entry.VTDouble = new VTDouble(number.ToString("R", CultureInfo.InvariantCulture)); break;
                    default: entry.VTLPWSTR = new VTLPWSTR(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
                }

                properties.Append(entry);
            }

            document.AddCustomFilePropertiesPart().Properties = properties;
        }

        private static void ReadDocumentProperties(SpreadsheetDocument document, ExcelWorkbook book)
        {
            if (document.PackageProperties.Created is DateTime created) book.BuiltinDocumentProperties["Creation Date"].Value = created.ToLocalTime();
            if (document.PackageProperties.Modified is DateTime modified) book.BuiltinDocumentProperties.Set("Last Save Time", modified.ToLocalTime());
            book.BuiltinDocumentProperties["Category"].Value = document.PackageProperties.Category ?? string.Empty;

            foreach (CustomDocumentProperty property in document.CustomFilePropertiesPart?.Properties.Elements<CustomDocumentProperty>() ?? Enumerable.Empty<CustomDocumentProperty>())
            {
                object value;
                if (property.VTBool != null) value = property.VTBool.Text == "true" || property.VTBool.Text == "1";
                else if (property.VTFileTime != null) value = DateTime.Parse(property.VTFileTime.Text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime();
                else if (property.VTInt32 != null) value = int.Parse(property.VTInt32.Text, CultureInfo.InvariantCulture);
                else if (property.VTDouble != null) value = double.Parse(property.VTDouble.Text, CultureInfo.InvariantCulture);
                else value = property.VTLPWSTR?.Text ?? property.InnerText;
                book.CustomDocumentProperties.Add(property.Name, false, PropertyCollection.TypeOf(value), value);
            }
        }
    }
}
