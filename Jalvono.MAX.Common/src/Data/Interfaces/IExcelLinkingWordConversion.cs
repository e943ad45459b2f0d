/*
 * Contract for turning an Aspose.Cells worksheet range into an Aspose.Words table built through
 * the given DocumentBuilder. It also formats single cells as accounting text for a column width
 * and exposes the decimal-alignment regex and percentage-format state.
 */
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using System.Collections.Generic;

namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface IExcelLinkingWordConversion
    {
        Table GetDocumentPart(Worksheet excelWorksheet, Range range, Document doc, DocumentBuilder builder);
        Dictionary<double, double> SpacesToDecrement { get; set; }
        string ApplyAccountingFormat(Aspose.Cells.Cell excelCell, double colWidth);
        bool FoundPercentageFormat { get; set; }
        string AlignDecimalsRegex { get; }
    }
}
