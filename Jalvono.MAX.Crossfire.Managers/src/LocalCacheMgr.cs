/*
 * Provides one shared instance that holds a base directory for cache files, picks unused file
 * paths in it, sets the Aspose Words and Cells licenses once, and reads the session's current user
 * name. Its static helpers build Word or Excel document data either from an Open XML document's
 * bytes, via the embedded XML that Utilities extracts, or from a raw XML string. TheMgr creates
 * the instance on first read, and the license flags and BaseDirectory live on that instance.
 */
using System;
using System.IO;

using Jalvono.MAX.Client.SessionManager;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

using Jalvono.MAX.Client.DocumentInterface;

using Aospe = Aspose.Words;
using Asposecells = Aspose.Cells;

namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// Singleton class to manage local cache files
    /// </summary>
    public class LocalCacheMgr : ILocalCacheManager
    {
        /// <summary>
        /// Created on the first read of TheMgr and returned by every later read.
        /// </summary>
        private static LocalCacheMgr theMgr;
        #region Constructor

        /// <summary>
        /// Private constructor so that we can't have multiple instances
        /// of this class
        /// </summary>
        protected LocalCacheMgr()
        {
        }
        #endregion

        /// <summary>
        /// InitializeAsposeLicense sets each flag only after SetLicense returns, so if SetLicense
        /// throws, the flag stays false and a later call tries again.
        /// </summary>
        private bool isAsposeWordInitialized=false;
        private bool isApsoseCellsInitialized=false;

        #region Singleton access

        /// <summary>
        /// Singleton access to the LocalCacheMgr
        /// </summary>
        public static LocalCacheMgr TheMgr
        {
            get
            {
                if (null == theMgr)
                    theMgr = new LocalCacheMgr();

                return theMgr;
            }
        }
        #endregion

        #region Directory locations

        /// <summary>
        /// The Base Directory (for cache)  used for placing files
        /// </summary>
        #region ILocalCacheManager Members

        public string BaseDirectory { get; set; } = ProductInfo.LocalApplicationDataFolder;

        #endregion

        #endregion

        #region Utilities

        /// <summary>
        /// isWord picks both the extraction call and the wrapper type whose Folio is returned. The
        /// source bytes are stored in FolioSheetInfo in both branches. When no XML is found, the
        /// result is a new WordDocumentData whatever isWord is, and its object type comes from the
        /// design template.
        /// </summary>
        public static Crossfire.Data.DocumentData GetDocumentDataFromOpenXMLDocument(byte[] xmlDoc, bool isWord)
		{
			string xml;
			if (isWord)
				xml = Common.Data.Utilities.GetBriterelCustomXMLFromDesignDocument(ref xmlDoc, false);
			else
				xml = Common.Data.Utilities.GetBriterelCustomXMLFromWorkbook(xmlDoc);

			if (null != xml)
			{
				Crossfire.Data.DocumentData result;
				if (isWord)
					result = ((Common.Data.Utilities.XmlDeserializeStringToObject(xml, typeof(DocumentDataWrapper<WordDocumentData>)) as DocumentDataWrapper<WordDocumentData>).Folio);
				else
					result = ((Common.Data.Utilities.XmlDeserializeStringToObject(xml, typeof(DocumentDataWrapper<ExcelDocumentData>)) as DocumentDataWrapper<ExcelDocumentData>).Folio);

				result.MyFolioProperties.FolioSheetInfo = xmlDoc;

				return result;
			}
			else
			{
				Crossfire.Data.DocumentData result = WordDocumentData.Create();
				result.MyNuggetInfo.MyObjectType = Crossfire.Data.DocumentData.MyDesignTemplate.GetDocumentProperties().GetDocumentObjectType();
                result.MyFolioProperties.FolioSheetInfo = xmlDoc;
				return result;
			}
		}

		/// <summary>
		/// Null or empty input throws ArgumentException. Otherwise the string is read through a
		/// stream, and the result is null when FromStream returns null.
		/// </summary>
		public static Crossfire.Data.DocumentData GetDocumentDataFromXml(String xmlDoc, bool isWord)
		{
			if (String.IsNullOrEmpty(xmlDoc))
				throw new ArgumentException("Value can't be null or empty", "xmlDoc");

			using (StringStream stream = new StringStream(xmlDoc))
			{
				if (isWord)
					return DocumentDataWrapper.FromStream<WordDocumentData>(stream)?.Folio;
				else
					return DocumentDataWrapper.FromStream<ExcelDocumentData>(stream)?.Folio;
			}
		}

        /// <summary>
        /// Uses BaseDirectory, or the temp directory when BaseDirectory is null or empty. Suffixes
        /// start at 2 and use invariant culture. For example, with "Report" and ".docx", if
        /// Report.docx and Report2.docx exist, the loop returns the path of Report3.docx.
        /// </summary>
        public string FindTempFilename(string nameWithoutExt, string ext)
		{
			string directory = BaseDirectory;
			if (String.IsNullOrEmpty(directory))
				directory = TempDirectoryHelper.GetTempDirectory();

			string result = Path.Combine(directory, nameWithoutExt + ext);
			
			int i = 2;
			while (File.Exists(result))
			{
                result = Path.Combine(directory, nameWithoutExt + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ext);
				++i;
			}

			return result;
		}
        /// <summary>
        /// The license files are named without a folder, so SetLicense resolves them itself. Each
        /// library's license is set at most once per instance.
        /// </summary>
        public void InitializeAsposeLicense()
        {
            if (isAsposeWordInitialized == false)
            {
                string licenseFilename = "Aspose.Words.lic";
                Aospe.License license = new Aospe.License();
                license.SetLicense(licenseFilename);
                isAsposeWordInitialized = true;
            }

            if (isApsoseCellsInitialized == false)
            {
                string licenseFilename = "Aspose.Cells.lic";
                Asposecells.License license = new Asposecells.License();
                license.SetLicense(licenseFilename);
                isApsoseCellsInitialized = true;
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when the session has no current user.
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                var currentUser = SessionMgr.TheMgr.CurrentUser; 
                if (currentUser == null)
                    return string.Empty;
                else
                    return currentUser.UserName;

            }
        }
        #endregion
    }
}
