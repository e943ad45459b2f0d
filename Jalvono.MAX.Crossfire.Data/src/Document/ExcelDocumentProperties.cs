/*
 * Fixed settings that describe Excel documents to the hosting client. They supply object types,
 * file extensions, dialog filter strings, a settings file name, a metadata cache name and feature
 * flags. Every member returns a constant, apart from the container identity, which one shared
 * static instance provides for the Excel application type.
 */
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using Strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace Jalvono.MAX.Crossfire.Data.Document
{
    public class ExcelDocumentProperties : IDocumentProperties
    {
        /// <summary>
        /// Dialog filter format is "label|pattern". This one offers plain .xlsx and is exposed
        /// through the static FileSaveFilter, whereas the instance save filter offers .xlsxai.
        /// </summary>
        const string excelFileSaveFilter = "Excel Workbook (*.xlsx)|*.xlsx";

        public DocumentContainerIdentity ContainerId { get; } = DefaultContainerId;

        public static DocumentContainerIdentity DefaultContainerId { get; } = new DocumentContainerIdentity((int)OfficeAppType.Excel);

        public bool SupportsSections
        {
            get { return false; }
        }

        public bool SupportsOrphans
        {
            get { return false; }
        }

        public bool SupportsHierarchies
        {
            get { return true; }
        }

        public bool SupportsQueries
        {
            get { return true; }
        }

        public ObjectType GetDocumentObjectType()
        {
            return ObjectType.DynamicFolio;
        }

        public ObjectType GetLocalDocumentObjectType()
        {
            return ObjectType.LocalFolio;
        }

        /// <summary>
        /// Local files use the .xlsxai extension, while the default save extension is .xlsx.
        /// </summary>
        public string GetLocalFileExtension()
        {
            return ".xlsxai";
        }

        public string GetLocalFileSaveFilterOption()
        {
            return ProductInfo.ProductNameShort + " (*.xlsxai)|*.xlsxai";
        }

        public string GetLocalFileSaveDefaultExt()
        {
            return ".xlsx";
        }

        public static string FileSaveFilter
        {
            get { return excelFileSaveFilter; }
        }

        public string GetLocalFileOpenFilterOption()
        {
            return Strings.ReportingExcelFileOpenFilter;
        }

        /// <summary>
        /// Unlike the other extension members, this value includes a leading wildcard.
        /// </summary>
        public string GetLocalFileOpenDefaultExt()
        {
            return "*.xlsxai";
        }

        public string GetWorkspaceFileNamePrefix()
        {
            return "ExcelSettings.xml";
        }

        public string GetMetaDataCacheName()
        {
            return "Adaptive";
        }

        public bool SupportsRoundBasedWorkFlow
        {
            get { return false; }
        }

        public bool SupportsExcelLinking
        {
            get { return false; }
        }

        /// <summary>
        /// Excel uses 1 here, while WordDocumentProperties uses 0.
        /// </summary>
        public int NodeLableIndexOffset
        {
            get
            {
                return 1;
            }
        }

        public bool SupportsQueryViewToolStrip
        {
            get { return true; }
        }

        public OfficeAppType ApplicationType
        {
            get { return OfficeAppType.Excel; }
        }

        public string DefaultFileName
        {
            get { return "Book1"; }
        }
    }
}
