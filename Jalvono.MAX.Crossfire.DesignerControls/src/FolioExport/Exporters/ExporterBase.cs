/*
 * Holds an exporter's format, friendly name and file format filter, all set once through the
 * protected constructor of a derived class and readable afterwards through properties with private
 * setters.
 */
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters
{
    public abstract class ExporterBase
    {
        protected ExporterBase(Common.Data.FolioExportFormat format, string formatName, string formatFilter)
        {
            ExportFormat = format;
            FileFormatFilter = formatFilter;
            FormatFriendlyName = formatName;
        }

        /// <summary>
        /// Static and readonly, so every derived exporter sees the same folder name.
        /// </summary>
        protected static readonly string EXPORT_TEMP_FOLDERNAME = "TempFolioExport";

        public Common.Data.FolioExportFormat ExportFormat { get; private set; }

        public string FormatFriendlyName { get; private set; }

        public string FileFormatFilter { get; private set; }
    }
}
