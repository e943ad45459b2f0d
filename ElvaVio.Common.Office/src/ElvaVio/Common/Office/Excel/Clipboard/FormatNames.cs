namespace ElvaVio.Common.Office.Excel.Clipboard
{
    /// <summary>
    /// These are the formats of the data that back up what's in the clipboard
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal static class FormatNames // These are formats that Excel 2016 supports.
    {
        // Chart formatting on the clipboard looks like this:
        // <xml xmlns:c="urn:schemas:c="urn:schemas-office:office"
        // xmlns:o="urn:schemas:o="urn:schemas-office:office"
        // xmlns:x="http://schemas.microsoft.com/office/excel/2006/main">
        // <o:DocumentProperties>
        // <o:LinkSource>
        // #REF!$A$1
        // </o:LinkSource>
        // </o:DocumentProperties>
        // <c:SheetData>
        // <c:Cell c:Column="0" c:Width="62" c:Height="15">
        // <c:Value c:Type="String">Format</c:Value>
        // </c:Cell>
        // </c:SheetData>
        // </xml>
        internal const string XmlSpreadSheet = @"XML Spreadsheet";
        // The data that is returned by getting this format is one of two cases.
        // If it's a chart, it will be #REF!$A$1 (from above)
        // If it's a named range, it will look something like this instead:
        // '[Book1]Sheet1'!TestWidget
        internal const string LinkSource = @"Link Source";

        // Chart formatting on the clipboard looks like this:
        // BitmapSource
        // FromEMF: True
        // FromWMF: True
        // FromJPEG: True
        // FromPNG: True
        internal const string ArtGVML = @"Art::GVML ClipFormat";

        // Idea came from here: https://stackoverflow.com/questions/8894281/c-sharp-to-programmatically-get-shortcut-reference-string-from-outlook/15224055#15224055
        // Which in turn branched from: https://msdn.microsoft.com/en-us/library/ms669173.aspx
        // IDataObject.GetData("Link") returns a System.IO.MemoryStream with its Length property equal to 0,
        // unless we are dealing with whole objects, like images/charts/queried-tables
        internal const string Link = @"Link";
    }
}
