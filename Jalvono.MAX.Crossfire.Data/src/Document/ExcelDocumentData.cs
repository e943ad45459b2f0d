/*
 * Holds the serializable state of an Excel report document: a version stamp, worksheet records
 * found by name or by GUID, report criteria, folio cell data and calendar keys. BuildDocumentData
 * turns a loaded folio into this form, converting each sheet's row, column and cell nuggets into
 * cell-data entries keyed by location. SetSheets and AddReportingSheet add sheets by workbook name
 * and register them with the design template. Name lookups all go through TryGetDesignSheet, which
 * also checks the template's calculation mode, so name-based add, remove and query methods treat
 * sheets as absent when a template with manual calculation is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.DocumentInterface;

using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace Jalvono.MAX.Crossfire.Data.Document
{
    [Serializable]
	[XmlRoot("DD")]
	public class ExcelDocumentData : DocumentData, IReportDocument, IVersionedDocument
	{
        #region ~Landing and Upgrade versions

        public const int LatestVersion = 17;
        public const int LatestRevision = 0;

        /// <summary>
        /// Since the revision test passes for any non-negative revision, a document counts as
        /// current once its version equals 17.
        /// </summary>
        public override bool IsLatestVersion
        {
            get
            {
                return (CurrentVersion == LatestVersion && CurrentRevision >= 0);
            }
        }

        #endregion

        public string ContainerName
        {
            get { return null; }
        }

        public ElvaVio.OfficeConnect.DocumentModel.Document UpgradedDocument { get; set; }

        [XmlElement("HI")]
		public DocumentDataHeader MyDocumentDataHeader { get; set; } = new DocumentDataHeader();

		/// <summary>
		/// The getter returns a new array on each call, so editing it leaves the stored sheets
		/// unchanged. The setter replaces the whole collection and throws on a null array.
		/// </summary>
		[XmlArrayItem("ClientDesignSheetInfo", typeof(WorksheetInfo))]
		public WorksheetInfo[] DesignSheets
		{
            get
            {
                return designSheets.ToArray();
            }
            set
            {
                this.SetDesignSheets(new List<WorksheetInfo>(value));
            }
		}
        ClientDesignSheetInfoCollection designSheets = new ClientDesignSheetInfoCollection();

        public override ReportCriteria Criteria { get; set; }
        /// <summary>
        /// The XmlSerializer ShouldSerialize convention: Criteria is written only when it exists
        /// and has element sets, so null or empty criteria are left out of the XML.
        /// </summary>
        public bool ShouldSerializeCriteria()
        {
            return Criteria?.HasElementSets ?? false;
        }

        [XmlElement("CAAS")]
		public bool CachedAllowAutofitSetting { get; set; } = true;

		[XmlElement("NFD")]
		public SpreadsheetCellData FolioData { get; set; }

        /// <summary>
        /// The untyped ArrayList needs XmlArrayItem so the serializer can read and write its items
        /// as CalendarKeyInfo elements.
        /// </summary>
        [XmlArrayItem(typeof(CalendarKeyInfo))]
        public ArrayList CalendarKeyInfos { get; set; } = new ArrayList();

		/// <summary>
		/// Starts with default folio data whose suppression drops missing references and uses
		/// mapped account info; BuildDocumentData replaces it only when the folio carries its own
		/// data.
		/// </summary>
		public ExcelDocumentData() : base()
		{
			NuggetFolioCache folioData = new NuggetFolioCache
			{
				MySuppressionAttributes = new Common.Data.SuppressionAttributes(Common.Data.DrillDownSuppressionTypes.MissingReferences)
				{
					UseMappedAccountInfo = Common.Data.AttributeValueType.Yes
				}
			};
			this.FolioData = new SpreadsheetCellData(folioData);
		}

		/// <summary>
		/// Stamps the latest version and revision 0, which the constructor alone does not set here.
		/// </summary>
		new public static ExcelDocumentData Create()
		{
			return new ExcelDocumentData() { CurrentVersion = LatestVersion, CurrentRevision = 0};
		}

		public void SetDesignSheets(List<WorksheetInfo> list)
		{
			if(list == null)
			{
				throw new ArgumentNullException("list");
			}

			designSheets = new ClientDesignSheetInfoCollection(list);
		}

        /// <summary>
        /// Prefers the active sheet's own template region. It falls back to the document-level
        /// template when there is no active sheet, the sheet has no template, or the sheet's
        /// template returns null.
        /// </summary>
        public TemplateRegion GetSelectedTemplateRegion()
        {
            ClientDesignSheetInfo activeDesignSheet = GetActiveDesignSheetInfo() as WorksheetInfo;
            return activeDesignSheet?.DesignTemplate?.GetSelectedTemplateRegion()
                    ?? DesignTemplate?.GetSelectedTemplateRegion();
        }

        /// <summary>
        /// Each nugget is wrapped in cell data keyed by its location. Two nuggets at the same
        /// location overwrite each other, so the last one wins.
        /// </summary>
        void AddDesignsheet(DesignSheetInfo dsi)
		{
			WorksheetInfo wsi = new WorksheetInfo(dsi);

			this.AddReportingSheet(wsi);
		
			foreach (NuggetFolioCache nfc in dsi.RowNuggets)
			{
				SpreadsheetCellData dataCell = new SpreadsheetCellData(nfc);
				wsi.HashRowDataCollection[nfc.Location] = dataCell;
			}

			foreach (NuggetFolioCache nfc in dsi.ColumnNuggets)
			{
				SpreadsheetCellData dataCell = new SpreadsheetCellData(nfc);
				wsi.HashColumnDataCollection[nfc.Location] = dataCell;
			}
	
			foreach (NuggetFolioCache nfc in dsi.CellNuggets)
			{
				SpreadsheetCellData dataCell = new SpreadsheetCellData(nfc);
				wsi.HashCellDataCollection[nfc.Location] = dataCell;
			}

		}

		public void SetFolioDirty()
		{
			for (int i = 0; i < designSheets.Count; ++i)
			{
				designSheets[i].IsFolioLevelDirty = true;
			}
		}

        /// <summary>
        /// When the stored default key matches no sheet and sheets exist, the first sheet becomes
        /// the default and its key is written back to the folio properties. With no sheets the
        /// result is null.
        /// </summary>
        public ClientDesignSheetInfo GetDefaultDesignSheet()
        {
            BaseDesignSheetInfo bsi = null; 
            if (!TryGetDesignSheet(MyFolioProperties.DefaultSheetKey, out bsi) && designSheets.Count > 0)
            {
                bsi = designSheets[0];
				MyFolioProperties.DefaultSheetKey = bsi.SheetKey;
            }

            return bsi as ClientDesignSheetInfo; 
        }

		/// <summary>
		/// The out value is set before TryGetDesignSheet checks the calculation mode, so a sheet
		/// that exists is returned even when the lookup reports false; only the name resync is
		/// skipped. The stored active name is rewritten to the sheet's own Name when the two differ
		/// under current-culture comparison. The result is null when no sheet has that name.
		/// </summary>
		public override ClientDesignSheetInfo GetActiveDesignSheetInfo()
		{
			WorksheetInfo result;
			if (TryGetDesignSheet(ActiveDesignTemplateSheetName, out result))
			{
                if (MyDesignTemplate?.IsCalculationAutomatic ?? true)
                {
                    if (!ActiveDesignTemplateSheetName.Equals(result.Name, StringComparison.CurrentCulture))
                    {
                        ActiveDesignTemplateSheetName = result.Name;
                    }
                }
			}
			return result;
        }

        /// <summary>
        /// The sheet is added before the template registration, so it stays in the collection even
        /// when the result is false. The result is false when there is no design template.
        /// </summary>
        public bool AddReportingSheet(WorksheetInfo designSheet)
        {
            if (designSheet == null)
            {
                throw new ArgumentNullException("designSheet");
            }

            designSheets.Add(designSheet);
            return this.DesignTemplate?.SetReportingSheetKey(designSheet.Name,designSheet.SheetKey) ?? false;
		}

		/// <summary>
		/// Does nothing when the lookup fails, including when the sheet exists but a template with
		/// manual calculation is set.
		/// </summary>
		public void RemoveDesignSheet(string sheetName)
		{
			WorksheetInfo dsi;
			if (TryGetDesignSheet(sheetName, out dsi))
			{
				designSheets.Remove(dsi);
			}
		}

        public bool IsDesignSheet(string name)
        {
            WorksheetInfo dsi;
            return TryGetDesignSheet(name, out dsi);
        }

        /// <summary>
        /// sheetNames must not be null. After the names are added, a document with no default sheet
        /// key gets the first sheet as its default.
        /// </summary>
        public void SetSheets(string[] sheetNames)
        {
            foreach (string name in sheetNames)
            {
                //Skip Hidden Crossfire worksheet since we don't use it
                if (name == "CrossfireHiddenWorksheet")
                { 
                    continue;
				}
                    
                WorksheetInfo cdsi;
                if (!TryGetDesignSheet(name, out cdsi))
                {
                    AddReportingSheet(name);
                }
            }

            if(this.MyFolioProperties.DefaultSheetKey.Equals(Guid.Empty) && designSheets.Count > 0)
            {
                this.MyFolioProperties.DefaultSheetKey = designSheets[0].SheetKey;
            }
        }

        /// <summary>
        /// Unlike AddReportingSheet, adds the sheet without registering its name and key with the
        /// design template.
        /// </summary>
        public void AddDesignSheet(WorksheetInfo cdsi)
		{
			if(cdsi == null)
			{
				throw new ArgumentNullException("cdsi");
			}
			this.designSheets.Add(cdsi);
		}

		/// <summary>
		/// Copies each sheet's current Name into SavedName so the serialized document records the
		/// names at save time.
		/// </summary>
		public override void PrepareDocumentForSerialization()
		{
			foreach (ClientDesignSheetInfo designSheet in DesignSheets)
			{
				designSheet.SavedName = designSheet.Name;
			}
		}

		/// <summary>
		/// Returns false without adding anything when the name is already found; otherwise it
		/// creates a sheet for the name and returns the template registration result.
		/// </summary>
		public bool AddReportingSheet(string sheetName)
		{
            WorksheetInfo cdsi = null;

            if (TryGetDesignSheet(sheetName, out cdsi))
            {
                return false;
            }

            cdsi = new WorksheetInfo(sheetName);

			return AddReportingSheet(cdsi);
        }

        #region ~IReportDocument Members~

        public IEnumerable<IReportSheet> Sheets
        {
            get { return DesignSheets; }
        }

        #endregion

        /// <summary>
        /// Both summary flags keep the value from the last sheet processed, since the loop
        /// overwrites them each time; with no sheets they stay true. Example: two sheets with
        /// IsSummaryRowOnBottom true then false give false. The collected SavedName values go to
        /// the template in folio order.
        /// </summary>
        public static ExcelDocumentData BuildDocumentData(NuggetFolio folio)
        {
            ExcelDocumentData result = ExcelDocumentData.Create();

            result.MyNuggetInfo = folio.Info;
            result.MyFolioProperties = folio.MyFolioProperties;
            result.CachedAllowAutofitSetting = folio.MyFolioProperties.AllowAutofitColumns;
            List<string> designNames = new List<string>();
            
			bool summaryRowAtBottom = true;
            bool summaryColAtRight = true;

            for(int i = 0; i < folio.DesignSheets.Length; ++i)
			{
                DesignSheetInfo dsi = folio.DesignSheets[i];
                designNames.Add(dsi.SavedName);
                summaryRowAtBottom = dsi.IsSummaryRowOnBottom;
                summaryColAtRight = dsi.IsSummaryColOnRight;
                result.AddDesignsheet(dsi);
			}

            MyDesignTemplate.AddWorksheets(designNames, folio.MyFolioProperties, summaryRowAtBottom, summaryColAtRight);
		
			if (folio.MyNuggetFolioData != null)
			{
				SpreadsheetCellData folioDataCell = new SpreadsheetCellData(folio.MyNuggetFolioData);
				result.FolioData = folioDataCell;
			}

			return result;
		}

        /// <summary>
        /// Matches by key alone, with no calculation-mode check, unlike the name overload.
        /// </summary>
        public override bool TryGetDesignSheet(Guid sheetKey, out BaseDesignSheetInfo designSheet)
        {
            bool foundIt = designSheets.Contains(sheetKey);
            designSheet = foundIt ? designSheets[sheetKey] : null;

            return foundIt;
        }

        /// <summary>
        /// The out value can be non-null while the method returns false: that happens when a
        /// template exists with manual calculation.
        /// </summary>
        public bool TryGetDesignSheet(string sheetName, out WorksheetInfo designSheet)
		{
            designSheet = null;
            designSheet = designSheets.Contains(sheetName) ? designSheets[sheetName] : null;
            //has to be automatic because there is no manage current sheet user feature for excel
            return (MyDesignTemplate ==  null || MyDesignTemplate.IsCalculationAutomatic) && designSheet != null;
		}

        public void UpdateVersion()
        {
            CurrentVersion = LatestVersion;
            CurrentRevision = 0;
        }
    }

    /// <summary>
    /// Pairs a calendar id with its nugget key; it is serialized as an item of CalendarKeyInfos.
    /// </summary>
    [Serializable]
	public class CalendarKeyInfo
	{
		public ushort CalendarId;
		public NuggetKey CalendarKey = NuggetKey.Empty;

		public CalendarKeyInfo()
		{
		}
	}
}
