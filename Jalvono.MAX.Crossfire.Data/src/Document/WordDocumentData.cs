/*
 * Holds the serializable state of a Word document, which has exactly one design sheet,
 * LinkDocument, exposed to the serializer as a one-element array. Instances come only from Create,
 * because the constructor is private; it builds the sheet and names it as the active sheet. The
 * note block is created on demand under a fixed name. GetReviewFilterLinkingInfo joins the folio's
 * Excel source links to Word destination links and returns the block, range and table-flag triples
 * that a review filter type asks for.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;

using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Crossfire.Data.Document
{

	/// <summary>
	/// A flags enum, so values combine: Paragraph | Table is 3.
	/// </summary>
	[Flags]
	public enum HighlightTypes
	{
		None = 0,
		Paragraph = 1,
		Table = 2
	}

	[Serializable]
	[XmlRoot("DD")]
	public class WordDocumentData : DocumentData
	{
		#region ~Landing and Upgrade versions

		public const int LatestVersion = WordDocumentVersion.LatestVersion;
		public const int LatestRevision = WordDocumentVersion.LatestRevision;

		/// <summary>
		/// Unlike the Excel document, this requires the revision to be at least the latest
		/// revision.
		/// </summary>
		public override bool IsLatestVersion
		{
			get
			{
				return (CurrentVersion == LatestVersion && CurrentRevision >= LatestRevision);
			}
		}

		#endregion

		public const string DocumentSheetName = "Document";
		public const string DocumentNoteBlockName = "DocumentNoteBlock";

		[XmlIgnore]
		public DocumentInfo LinkDocument { get; private set; }

		/// <summary>
		/// The getter always returns one element. The setter keeps the first element, sets null for
		/// an empty array and throws for a null array.
		/// </summary>
		[XmlArrayItem("ClientDesignSheetInfo", typeof(DocumentInfo))]
		public DocumentInfo[] DesignSheets {
			get
			{
				return new DocumentInfo[1] {LinkDocument};
			}
			set
			{
				LinkDocument = value.FirstOrDefault();
			}
		}

		private WordDocumentData()
			: base()
		{
			CreateDocumentSheet();
			ActiveDesignTemplateSheetName = DocumentSheetName;
		}

		public void CreateDocumentSheet()
		{
			LinkDocument = new DocumentInfo();
		}

		/// <summary>
		/// Sets only the version; the revision is left at whatever the base type gives.
		/// </summary>
		new public static WordDocumentData Create()
		{
			return new WordDocumentData() { CurrentVersion = LatestVersion };
		}

		/// <summary>
		/// Returns null when there is no LinkDocument. An existing block with an empty sheet name
		/// gets DocumentSheetName filled in.
		/// </summary>
		public NoteblockInfo GetDocumentNoteblockInfo()
		{
			if (LinkDocument != null)
			{
				NoteblockInfo retVal = LinkDocument.Noteblocks.ContainsKey(DocumentNoteBlockName) ? LinkDocument.Noteblocks[DocumentNoteBlockName] as NoteblockInfo : null;
				if(retVal == null)
				{
					retVal = new NoteblockInfo{ SheetName = DocumentSheetName };
					// NoteblockInfo.Id is DocumentNoteBlockName, so the next lookup by name finds
					// the new block.
					LinkDocument.Noteblocks[NoteblockInfo.Id] = retVal;
				}
				else if(string.IsNullOrEmpty(retVal.SheetName))
				{
					retVal.SheetName = DocumentSheetName;
				}

				return retVal;
			}

			return null;
		}

		public void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
		{
			LinkDocument.GetAllLinkingInfos(ref taggingInfoItems, taggingListFilter);
		}

		public override void PrepareDocumentForSerialization()
		{
			this.LinkDocument.SavedName = this.LinkDocument.Name;
		}

		public override ClientDesignSheetInfo GetActiveDesignSheetInfo()
		{
			return LinkDocument;
		}

		/// <summary>
		/// Only the single document sheet can match, by its key.
		/// </summary>
		public override bool TryGetDesignSheet(Guid sheetKey, out BaseDesignSheetInfo designSheet)
		{
			designSheet = null;
			if(LinkDocument != null)
			{
				if(LinkDocument.Key.Equals(sheetKey))
				{
					designSheet = LinkDocument;
					return true;
				}
			}
			return false;
		}

		public IList<ReviewFilterLinkedFolioInfo> GetReviewFilterLinkingInfo(FilterParameterPackage filterPackage)
		{
			// Returns null for a null package or for a filter type other than LinkedAll, LinkedNarrative or
			// LinkedTable.
			IList<ReviewFilterLinkedFolioInfo> returnList = null;

			if (filterPackage != null)
			{
				// LinkedAll and LinkedNarrative filter types are returning too many results, unless links are both the workbook and detail block
				if (filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedAll ||
					filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedNarrative ||
					filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedTable)
				{
					var sourceLinks = MyFolioProperties.MyLinks.MyLinks.SelectMany(s => s.SourceLinks)
						.ToList()
						.ConvertAll(c => (SourceExcelLinkDetail) c)
						.Select(ss => 
							new 
							{
								ss.MyId, 
								ss.IsTableLink, 
								ss.MyRangeName
							})
						.OrderBy(o =>
							o.MyId);

					// Each destination keeps its block id as a string, together with the id of the
					// source link it points to.
					var destLinks = MyFolioProperties.MyLinks.MyLinks.SelectMany(s => s.DestinationLinks)
						.ToList()
						.ConvertAll(c => (DestinationWordLinkDetail) c)
						.Select(ss => 
							new 
							{
								DetailBlock = ss.MyBlockId.ToString(), 
								SourceId = ss.MySourceLinkId
							})
						.OrderBy(o => o.SourceId);

					// The join pairs each destination with the sources whose MyId equals its
					// MySourceLinkId. A destination with no matching source is dropped. Example:
					// block 7 pointing to source 3, which is a table link on range "R", yields
					// {"7", true, "R"}.
					returnList = destLinks
						.Join(sourceLinks,
							d => d.SourceId,
							s => s.MyId,
							(d, s) => 
								new ReviewFilterLinkedFolioInfo
								{
									DetailBlockId = d.DetailBlock, 
									IsTableLink = s.IsTableLink, 
									RangeName = s.MyRangeName
								}).ToList();

					// LinkedNarrative keeps only range links and LinkedTable keeps only table links; LinkedAll
					// keeps both.
					if (filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedNarrative ||
						filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedTable)
					{
						// For LinkedNarrative the lambda keeps rows where IsTableLink is false;
						// for LinkedTable it keeps rows where IsTableLink is true. So the block-7
						// row above survives LinkedTable but not LinkedNarrative.
						returnList = returnList.Where(w =>
							(!w.IsTableLink && filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedNarrative) ||
							(w.IsTableLink && filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedTable))
							.ToList();
					}

					// Block ids are strings here, so the default string ordering puts "10" before
					// "9".
					returnList = returnList.OrderBy(o => o.DetailBlockId).ToList();
				}
			}

			return returnList;
		}
	}
}
