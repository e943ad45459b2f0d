using System;
using ElvaVio.Common.Office.Excel;

namespace ElvaVio.Common.Office.PowerPoint
{
    /// <summary>
    /// A <see cref="LinkSource" /> holds information about the source reference for a given PowerPoint link.
    /// </summary>
    public class LinkSource : Excel.LinkSource
    {
        /// <summary>
        /// Gets the path for the link source 'file path' part.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkSource"/> class.
        /// </summary>
        /// <param name="filePath">Path for the link's source file.</param>
        /// <param name="sheetName">Spreadsheet name where the link's source object is located.</param>
        /// <param name="sourceName">The source name.</param>
        /// <exception cref="System.ArgumentException">Can't be null or empty.</exception>
        /// <exception cref="ArgumentNullException">Both <paramref name="filePath"/> and <paramref name="sheetName"/> can't be null or empty.</exception>
        public LinkSource(string filePath, string sheetName, string sourceName)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(filePath));
            }

            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sheetName));
            }

            this.FilePath = filePath;
            this.SheetName = sheetName;

            // For C:\book.xlsx and sheet Sheet1 this is "[book.xlsx]Sheet1". Only the file name
            // goes into it, not the folder.
            var xlFileSheetIdentity = "[" + System.IO.Path.GetFileName(this.FilePath) + "]" + this.SheetName;
            var fullSourceName = sourceName ?? string.Empty;
            // A source name that is absent or starts with that identity is taken as a chart:
            // "[book.xlsx]Sheet1 Chart 1" gives Name "Chart 1". Any other name is kept whole as a
            // defined name.
            if (string.IsNullOrEmpty(fullSourceName) || fullSourceName.StartsWith(xlFileSheetIdentity, StringComparison.CurrentCultureIgnoreCase))
            {
                // An absent source name ends up as an empty Name, and ToString then omits the
                // third part.
                this.Name = fullSourceName.Replace(xlFileSheetIdentity, string.Empty).Trim();
                this.LinkSourceType = LinkSourceType.Chart;
            }
            else
            {
                this.Name = sourceName;
                this.LinkSourceType = LinkSourceType.DefinedName;
            }
        }

        /// <summary>
        /// Given an Excel URI in the form ("C:\book.xlsx") with a link source as a chart component (file!sheet!chart name)
        /// or as a defined name (file!sheet!definedName), this method returns a LinkSource object.
        /// </summary>
        /// <param name="sourceFullName">Work book hyperlink path containing the sheet name and defined name.</param>
        /// <returns>A <see cref="LinkSource"/> instance; otherwise, returns <c>null</c> if it is not a valid full source name.</returns>
        public static LinkSource FromSourceFullName(string sourceFullName)
        {
            LinkSource linkSource = null;
            if (string.IsNullOrEmpty(sourceFullName))
            {
                return null;
            }

            // Link source full is like "[FilePath]SheetName!SourceName"
            // ObjectLinkInfo Name has LinkRange property for Excel, but we are in PowerPoint
            // that property is null and we need to get at least the file path from it.
            // It also could be an URI for a Web Drive based queries. We will inspect the URI
            // and if it is a file we will use file path's otherwise we flag it as a Web Query.

            bool isWebQuery = false;
            // Only absolute URIs are rewritten. A file URI becomes a local path, and any other
            // scheme marks the link as web based and keeps the URI text.
            if (Uri.TryCreate(sourceFullName, UriKind.RelativeOrAbsolute, out Uri uri) && uri.IsAbsoluteUri)
            {
                if (uri.IsFile)
                {
                    sourceFullName = uri.LocalPath;
                }
                else
                {
                    isWebQuery = true;
                    sourceFullName = uri.ToString();
                }
            }

            // Example: "C:\book.xlsx!Sheet1!Total" splits into path, sheet and source name. Parts
            // after the third are ignored, and with only two parts the source name is empty.
            var parts = sourceFullName.Split('!');
            if (parts.Length >= 2)
            {
                var sourceName = parts.Length > 2 ? parts[2] : string.Empty;
                // An empty path or sheet gives null here instead of letting the constructor throw.
                if (!string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]))
                {
                    linkSource = new LinkSource(parts[0], parts[1], sourceName)
                    {
                        IsWebBased = isWebQuery
                    };
                }
            }

            return linkSource;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns><see cref="string" /> representation of the current link source.</returns>
        public override string ToString()
        {
            // The output is path!sheet, or path!sheet!name, for example "C:\book.xlsx!Sheet1!Chart
            // 1".
            if (string.IsNullOrEmpty(Name))
            {
                return FilePath + "!" + SheetName;
            }

            return FilePath + "!" + SheetName + "!" + Name;
        }
    }
}
