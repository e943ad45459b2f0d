/*
 * Extracts defined names from the clipboard's XML Spreadsheet format. GetAllDefinedNames copies
 * the clipboard stream without its final byte, loads the result as XML, and yields a DefinedName
 * for each NamedRange that has a non-empty Name and RefersTo. IsDefinedName takes the single name
 * when exactly one exists. Otherwise it picks the one whose Name matches the given string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
namespace ElvaVio.Common.Office.Excel.Clipboard
{
    using Clipboard = System.Windows.Forms.Clipboard;

    internal class XmlSpreadSheetFormatReader
    {
        internal static bool IsDefinedName(string rangeString, out DefinedName definedName)
        {
            definedName = null;
            // A null result is treated as empty, and ToArray runs the lazy query once.
            var definedNames = (GetAllDefinedNames() ?? Enumerable.Empty<DefinedName>()).ToArray();
            if (definedNames.Any())
            {
                // With exactly one defined name, that name is returned whatever rangeString holds.
                // With several, the match is an exact, case-sensitive comparison.
                if (definedNames.Length == 1)
                {
                    definedName = definedNames.Single();
                }
                else
                {
                    definedName = definedNames.FirstOrDefault(dn => dn.Name == rangeString);
                }
            }

            return definedName != null;
        }

        internal static IEnumerable<DefinedName> GetAllDefinedNames()
        {
            if (!Clipboard.ContainsData("XML Spreadsheet"))
            {
                // An absent format gives an empty sequence, but data that is not a memory stream
                // gives null, so callers must handle both.
                return Enumerable.Empty<DefinedName>();
            }

            var data = Clipboard.GetData("XML Spreadsheet");
            using (var memoryStream = data as MemoryStream)
            {
                if (memoryStream == null)
                {
                    return null;
                }

                using (var fixedStream = RemoveLastNullCharacter(memoryStream))
                {
                    var xmlDoc = XDocument.Load(fixedStream);
                    XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
                    // The query runs lazily, but it reads the fully loaded XDocument, so it can be
                    // enumerated after both streams are disposed. Names elements are found at any
                    // depth under Workbook.
                    var possibleDefinedNames = xmlDoc.Elements(ss + "Workbook")
                        .Where(wb => wb != null)
                        .SelectMany(wb => wb.Descendants(ss + "Names"), (wb, names) => new { wb, names })
                        .Where(c => c.names != null)
                        .SelectMany(c => c.names.Elements(ss + "NamedRange"), (c, definedName) => new { c, definedName })
                        .Where(c => c.definedName != null)
                        .Select(c => new { c, nameAttrib = c.definedName.Attribute(ss + "Name") })
                        .Select(c => new { c, refersToAttrib = c.c.definedName.Attribute(ss + "RefersTo") })
                        .Where(c => c.c.nameAttrib?.Value != null &&
                                    !string.IsNullOrEmpty(c.c.nameAttrib.Value) &&
                                    c.refersToAttrib?.Value != null &&
                                    !string.IsNullOrEmpty(c.refersToAttrib.Value))
                        .Select(c => new DefinedName(c.c.nameAttrib.Value, c.refersToAttrib.Value));
                    return possibleDefinedNames;
                }
            }
        }

        /// <summary>
        /// Copies the input in 4096-byte chunks and drops the last byte of the final chunk. It
        /// compares bytes copied with the input's full length, so it relies on reading from
        /// position 0. Example: 10000 bytes are read as 4096, 4096, then 1808, and 1807 of those
        /// are written, giving 9999. Example: 8192 bytes are read as 4096, then 4096 reaching the
        /// end, and 4095 of those are written.
        /// </summary>
        private static MemoryStream RemoveLastNullCharacter(MemoryStream nullTerminatedStream)
        {
            //This is need because original xml string has a null character which can't be loaded by XDocument.Load
            return GeneralUtility.SafeDisposableExecute<MemoryStream>(newStream =>
            {
                const int bufferSize = 4096;
                var buffer = new byte[bufferSize];
                while (true)
                {
                    var readSize = nullTerminatedStream.Read(buffer, 0, bufferSize);
                    if (readSize == bufferSize && newStream.Length + readSize != nullTerminatedStream.Length)
                    {
                        newStream.Write(buffer, 0, readSize);
                    }
                    else
                    {
                        newStream.Write(buffer, 0, readSize - 1); // dont' write out last null character
                        break;
                    }
                }

                // The copy is rewound so XDocument.Load reads it from the start.
                newStream.Position = 0;
            });
        }
    }
}
