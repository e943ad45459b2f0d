// Stand-in for Aspose.Cells.Workbook, LoadOptions and CellsException: a workbook read from an .xlsx file
// through DocumentFormat.OpenXml into memory (sheets, cell values and number formats, merged cells, column
// widths, hidden rows, defined names). The file is closed once it has been read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Aspose.Cells
{
    public class LoadOptions
    {
    }

    public class CellsException : Exception
    {
        public CellsException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class Workbook : IDisposable
    {
        // An encrypted (password-protected) .xlsx is an OLE compound file, not a zip package.
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public Workbook(string fileName) : this(fileName, new LoadOptions())
        {
        }

        /// <summary>
        /// loadOptions is ignored, and this LoadOptions has no Password, unlike the Aspose.Cells
        /// one.
        /// </summary>
        public Workbook(string fileName, LoadOptions loadOptions)
        {
            Worksheets = new WorksheetCollection();
            byte[] data;
            try
            {
                data = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new CellsException(e.Message, e);
            }

            // Every OLE compound file ends here, including an unencrypted .xls, which Aspose.Cells
            // opens.
            if (data.Length >= CompoundFileSignature.Length && CompoundFileSignature.SequenceEqual(data.Take(CompoundFileSignature.Length)))
            {
                throw new CellsException("Invalid password.");
            }

            try
            {
                using (var stream = new MemoryStream(data))
                using (var document = SpreadsheetDocument.Open(stream, false))
                {
                    Read(document.WorkbookPart);
                }
            }
            catch (Exception e) when (e is OpenXmlPackageException || e is FileFormatException || e is InvalidDataException || e is IOException)
            {
                throw new CellsException("The file is not a valid .xlsx workbook: " + e.Message, e);
            }
        }

        public WorksheetCollection Worksheets { get; }

        public void Dispose()
        {
        }

        private void Read(WorkbookPart workbookPart)
        {
            var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable?
                .Elements<X.SharedStringItem>().Select(i => i.InnerText).ToList() ?? new List<string>();
            var styles = ReadStyles(workbookPart.WorkbookStylesPart?.Stylesheet);

            foreach (var sheet in workbookPart.Workbook.Sheets.Elements<X.Sheet>())
            {
                var worksheet = new Worksheet(this, sheet.Name.Value);
                Worksheets.Add(worksheet);
                var part = workbookPart.GetPartById(sheet.Id.Value) as WorksheetPart;
                if (part != null)
                {
                    worksheet.Cells.Read(part.Worksheet, sharedStrings, styles);
                }
            }

            var definedNames = workbookPart.Workbook.DefinedNames;
            if (definedNames != null)
            {
                foreach (var definedName in definedNames.Elements<X.DefinedName>())
                {
                    Worksheet scope = null;
                    if (definedName.LocalSheetId != null && definedName.LocalSheetId.Value < Worksheets.Count)
                    {
                        scope = Worksheets[(int)definedName.LocalSheetId.Value];
                    }
                    Worksheets.Names.Add(new Name(Worksheets, definedName.Name.Value, definedName.Text, scope,
                        definedName.Hidden == null || !definedName.Hidden.Value));
                }
            }
        }

        private static List<Style> ReadStyles(X.Stylesheet stylesheet)
        {
            var styles = new List<Style>();
            if (stylesheet?.CellFormats == null)
            {
                return styles;
            }
            var customFormats = new Dictionary<uint, string>();
            if (stylesheet.NumberingFormats != null)
            {
                foreach (var format in stylesheet.NumberingFormats.Elements<X.NumberingFormat>())
                {
                    customFormats[format.NumberFormatId.Value] = format.FormatCode.Value;
                }
            }
            foreach (var cellFormat in stylesheet.CellFormats.Elements<X.CellFormat>())
            {
                uint id = cellFormat.NumberFormatId?.Value ?? 0;
                string custom;
                styles.Add(customFormats.TryGetValue(id, out custom) ? new Style(0, custom) : new Style((int)id, string.Empty));
            }
            return styles;
        }
    }
}
