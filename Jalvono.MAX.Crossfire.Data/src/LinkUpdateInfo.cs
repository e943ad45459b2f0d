using System;
using System.Collections.Generic;
using System.Linq;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Carries the state of one link update: a cloned source link, the files fetched for it, and
    /// the per-link results. Dispose releases only the Aspose workbook.
    /// </summary>
    public sealed class LinkUpdateInfo : IDisposable
    {
        /// <summary>
        /// This LinkedFolioInfo object is referring to the LinkedFolio that is the source for the CFE Folio.  Not to be confused with the source 
        /// FOLIO that was used to create that CFE Folio. 
        /// </summary>
        public LinkedFolioInfo MySourceLinkInfo;
        /// <summary>
        /// This variable will be set with the current value of the Excel file in the data model.
        /// </summary>
        public Aspose.Cells.Workbook AsposeWorkbook;
        public dynamic WordExporer;

        /// <summary>
        /// This boolean flag will be set to true if this source link that we are updating from is a CFE. 
        /// </summary>
        public bool IsFromCFE;
        /// <summary>
        /// This variable will get set when we perform a ReceiveFileFromFenixForLink, the command performed for the excel file.  
        /// </summary>
        public string MyLocalExcelFileName;
        /// <summary>
        /// This variable will get set when we performed a ReceiveFileFromFenixForLink for the Word file. 
        /// </summary>
        public string MyLocalWordFileName;
        public bool IsValid;
        public string Message;
        public string MyPassword;

        public bool SourceUpdateRequired;

        public class LinksNotCheckedOut
        {
            public Guid SourceLinkId;
            public Guid BlockId;
        }

        public List<LinksNotCheckedOut> SourceLinksSectionNotCheckedOut = new List<LinksNotCheckedOut>(); 

        public enum Status
        {
            Pending,
            WordUpdatedSuccessfully,
            ExcelDocumentDataUpdateFailed,
        }

        /// <summary>
        /// Null when no source link info is set, so callers must handle a missing header.
        /// </summary>
        public LibraryObjectHeader MyHeader
        {
            get
            {
                if (MySourceLinkInfo == null)
                    return null;

                return MySourceLinkInfo.MyHeader;
            }
        }

        public List<LinkStatusDetail> MyLinkStatusDetails = new List<LinkStatusDetail>();
        public class LinkStatusDetail
        {
            public Guid SourceLinkId;
            public Guid DestinationLinkId;
            public Status MyStatus;
            public DateTime DateLastUpdated;
            public string Message;
        }

        /// <summary>
        /// Builds one entry per input link, each holding its own clone of the link info, so later
        /// changes to the input links do not reach the entries. An empty list gives an empty
        /// result.
        /// </summary>
        public static List<LinkUpdateInfo> BuildStatusInfo(List<LinkedFolioInfo> links)
        {
            List<LinkUpdateInfo> retVal = new List<LinkUpdateInfo>();

            foreach (LinkedFolioInfo link in links)
            {
                using (LinkUpdateInfo info = new LinkUpdateInfo())
                {
                    info.MySourceLinkInfo = link.Clone() as LinkedFolioInfo;
                    retVal.Add(info);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only the workbook is released; no other field here is disposed.
        /// </summary>
        public void Dispose()
        {
            if (AsposeWorkbook != null)
                AsposeWorkbook.Dispose();
        }
    }
}
