using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// The source of a link into an Excel workbook: a defined name or a chart on a sheet.
    /// </summary>
    public class LinkSource
    {
        /// <summary>
        /// Gets the name of the sheet that holds the source.
        /// </summary>
        public string SheetName { get; protected set; }

        /// <summary>
        /// Gets the defined name or the chart name; empty for a whole chart sheet.
        /// </summary>
        public string Name { get; protected set; }

        public LinkSourceType LinkSourceType { get; protected set; }

        /// <summary>
        /// Gets or sets the result of the last <see cref="VerifyLinks"/>.
        /// </summary>
        public LinkSourceStatus Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether the source is a web address rather than a file.
        /// </summary>
        public bool IsWebBased { get; protected set; }

        /// <summary>
        /// Looks each source up in the workbook file and sets its <see cref="Status"/>: Found when
        /// its sheet holds the defined name or chart, LinkSourceNotFound when not, FileIsEncrypted
        /// when the file is no Open XML package (Excel stores encrypted workbooks that way); a
        /// missing file finds no source.
        /// Web-based sources can't be read here and are left to the host's own update.
        /// </summary>
        /// <param name="filePath">Path of the source workbook.</param>
        /// <param name="linkSources">The sources in that workbook.</param>
        public static void VerifyLinks(string filePath, IEnumerable<LinkSource> linkSources)
        {
            if (linkSources == null)
            {
                throw new ArgumentNullException(nameof(linkSources));
            }

            var sources = linkSources.ValidLinkSources().ToArray();
            sources.Where(s => s.IsWebBased).UpdateLinkSourceStatus(LinkSourceStatus.Found);
            var fileSources = sources.Where(s => !s.IsWebBased).ToArray();
            if (fileSources.Length == 0)
            {
                return;
            }

            try
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var document = SpreadsheetDocument.Open(stream, false))
                {
                    foreach (var source in fileSources)
                    {
                        source.Status = Contains(document.WorkbookPart, source) ? LinkSourceStatus.Found : LinkSourceStatus.LinkSourceNotFound;
                    }
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                fileSources.UpdateLinkSourceStatus(LinkSourceStatus.LinkSourceNotFound);
            }
            catch (Exception ex) when (ex is OpenXmlPackageException || ex is FileFormatException || ex is InvalidDataException)
            {
                fileSources.UpdateLinkSourceStatus(LinkSourceStatus.FileIsEncrypted);
            }
        }

        private static bool Contains(WorkbookPart workbookPart, LinkSource source)
        {
            var sheets = workbookPart?.Workbook.Sheets?.Elements<X.Sheet>().ToList() ?? new List<X.Sheet>();
            var sheetIndex = sheets.FindIndex(s => string.Equals(s.Name?.Value, source.SheetName, StringComparison.OrdinalIgnoreCase));
            if (sheetIndex < 0)
            {
                return false;
            }

            if (source.LinkSourceType == LinkSourceType.DefinedName)
            {
                // A workbook-wide name, or one scoped to this sheet.
                return (workbookPart.Workbook.DefinedNames?.Elements<X.DefinedName>() ?? Enumerable.Empty<X.DefinedName>())
                    .Any(n => string.Equals(n.Name?.Value, source.Name, StringComparison.OrdinalIgnoreCase) &&
                              (n.LocalSheetId == null || n.LocalSheetId.Value == sheetIndex));
            }

            var sheetPart = workbookPart.GetPartById(sheets[sheetIndex].Id);
            if (string.IsNullOrEmpty(source.Name))
            {
                return sheetPart is ChartsheetPart;
            }

            var drawingsPart = (sheetPart as WorksheetPart)?.DrawingsPart ?? (sheetPart as ChartsheetPart)?.DrawingsPart;
            return drawingsPart?.WorksheetDrawing != null && drawingsPart.WorksheetDrawing
                .Descendants<Xdr.NonVisualDrawingProperties>()
                .Any(p => string.Equals(p.Name?.Value, source.Name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Type of the object a clipboard link source points to.
    /// </summary>
    public enum LinkSourceType
    {
        Unknown,
        DefinedName,
        Chart
    }

    /// <summary>
    /// Result of looking up a link source.
    /// </summary>
    public enum LinkSourceStatus
    {
        Unknown,
        Found,
        FileNotFound, // Not currently used, but could be in the future
        SheetNotFound,  // Not currently used, but could be in the future
        LinkSourceNotFound,
        FileIsEncrypted,
    }
}
