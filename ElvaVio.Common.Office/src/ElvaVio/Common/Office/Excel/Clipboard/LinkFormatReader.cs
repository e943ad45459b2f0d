/*
 * Reads the clipboard's Link format as text and splits it into a source file name and a range
 * string. Both methods follow a try pattern: they return false and leave the out values null when
 * the data is absent, not a memory stream, empty, or not made of exactly five parts.
 */
using System;
using System.IO;
namespace ElvaVio.Common.Office.Excel.Clipboard
{
    using Clipboard = System.Windows.Forms.Clipboard;

    internal class LinkFormatReader
    {
        internal static bool ContainsLinkString(out string linkString)
        {
            linkString = null;
            if (!Clipboard.ContainsData("Link"))
            {
                return false;
            }

            var data = Clipboard.GetData("Link");
            // The using block disposes the stream taken from the clipboard whichever way the
            // method returns.
            using (var memoryStream = data as MemoryStream)
            {
                if (memoryStream == null)
                {
                    return false;
                }

                var streamReader = new StreamReader(memoryStream);
                if (streamReader == null)
                {
                    return false;
                }

                var possibleLinkString = streamReader.ReadToEnd();
                if (string.IsNullOrEmpty(possibleLinkString))
                {
                    return false;
                }

                linkString = possibleLinkString;
                return true;
            }
        }

        internal static bool TryParseLinkString(string linkString, out string fileName, out string rangeString)
        {
            fileName = null;
            rangeString = null;
            // The string is split on NUL characters and must give exactly five parts. For example,
            // four NUL separators give five parts, where the second part is the file name and the
            // third is the range.
            var parts = linkString.Split("\0".ToCharArray());
            if (parts.Length != 5)
            {
                return false;
            }

            fileName = parts[1];
            rangeString = parts[2];
            return true;
        }
    }
}
