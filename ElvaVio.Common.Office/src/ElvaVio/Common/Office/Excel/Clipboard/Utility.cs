/*
 * Decides what Excel content is on the clipboard by combining the three readers.
 * ContainsDefinedName first parses the Link Source name, then tries the XML Spreadsheet defined
 * names. If that finds none, it builds a formula from the Link format's range. ContainsExcelChart
 * reports a chart only when no defined names are present but both the link and the chart formats
 * are.
 */
using System.Linq;
namespace ElvaVio.Common.Office.Excel.Clipboard
{
    using Clipboard = System.Windows.Forms.Clipboard;

    public static class Utility
    {
        public static bool ContainsDefinedName(out DefinedName definedName)
        {
            definedName = null;

            string linkSourceName = LinkSourceFormatReader.GetLinkSourceName();
            // A null name from GetLinkSourceName fails here, because the parser rejects null or
            // empty input.
            if (!LinkSourceFormatReader.TryParseLinkSourceName(linkSourceName, out string sheetName, out string definedNameString))
            {
                return false;
            }

            return IsDefinedName(sheetName, definedNameString, out definedName);
        }

        public static bool ContainsExcelChart()
        {
            var wasDefinedName = false;
            
            var possibleDefinedNames = XmlSpreadSheetFormatReader.GetAllDefinedNames();
            
            if (possibleDefinedNames != null && possibleDefinedNames.Any())
            {
                wasDefinedName = true;
            }

            // Any defined name in the XML Spreadsheet data rules out a chart, even when the other
            // two formats are present.
            return !wasDefinedName && Clipboard.ContainsData("Link Source") && Clipboard.ContainsData("Art::GVML ClipFormat");
        }

        private static bool IsDefinedName(string sheetName, string name, out DefinedName definedName)
        {
            if (XmlSpreadSheetFormatReader.IsDefinedName(name, out definedName))
            {
                return true;
            }

            if (!LinkFormatReader.ContainsLinkString(out string linkString))
            {
                return false;
            }

            if (!LinkFormatReader.TryParseLinkString(linkString, out string sourceFileName, out string rangeString))
            {
                return false;
            }

            // When the Link range equals the name itself, no formula is built and the method
            // reports false.
            if (rangeString == name)
            {
                return false;
            }

            // Example: sheet "S" and range "R1C1" give the formula "=S!R1C1".
            var formula = $"={sheetName}!{rangeString}";
            definedName = new DefinedName(name, formula);
            return true;
        }
    }
}
