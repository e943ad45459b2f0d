using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.LabelDefinitions;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace Jalvono.MAX.Common.Data
{
	/// <summary>The "NFC" class: Defines all the properties and rules about data associated with a Cell in a workbook.
	/// </summary>
	/// <remarks>
	/// Contains all the information about data associated with a cell in a workbook
	/// </remarks>
	[Serializable]
	public class NuggetFolioCache : IComparable, ICloneable, INuggetFolioCacheFactory, IComparable<NuggetFolioCache>, IXmlSerializable, IReportPart
	{
		#region Public Enumeration

		public enum DataType
		{
			MetaData,
			Label,
			Value,
			CalendarNugget,
			EditedNameNugget,
			REPORTDEFINITION,
			DesignSheetQueryValues,
		}

		#endregion

		#region Private Constants

		private const string DynamicLabelDefinitionElementName = "MyDynamicLabelDefinition";
		private const string LabelElementName = "Label";
		private const string ExcelValueElementName = "XmlSerializationOnly_MyExcelValue";
		private const string CategoryNuggetContainersElementName = "MyCategoryNuggetContainers";
		private const string DataTypeElementName = "MyDataType";
		private const string IdElementName = "Id";
		private const string IsDesignDirtyElementName = "IsDesignDirty";
		private const string SuppressionAttributesElementName = "MySuppressionAttributes";
		private const string ExcelLinkIdElementName = "ExcelLinkId";

		#endregion

		#region Constructors

		public NuggetFolioCache(int column, int row, Guid sheetKey) : this(LocationHelper.CreateLocation(null, new SheetInfo(sheetKey), new CellAddress(row, column)))
		{
		}

		public NuggetFolioCache(ElvaVio.OfficeConnect.Locations.Location location)
		{
			Location = location;
		}

		#endregion

		#region Public Properties

		public DynamicLabelDefinition MyDynamicLabelDefinition
		{
			get
			{
				return myDynamicLabelDefinition;
			}

			set
			{
				myDynamicLabelDefinition = value;
			}
		}

		public ReportLabel Label { get; set; }

		public LabelSuppression MyLabelSuppression
		{
			get
			{
				return myLabelSuppression;
			}

			set
			{
				myLabelSuppression = value;
			}
		}

		public ElvaVio.OfficeConnect.Locations.Location Location { get; private set; } = LocationHelper.GetLocation(null, Guid.Empty, CellAddress.Empty);

		public ExcelValue MyExcelValue
		{
			get
			{
				// Never returns null. The first read stores an empty None value, which makes the
				// field non-null from then on.
				return myExcelValue ?? (myExcelValue = new ExcelValue(ExcelValue.ValueType.None, string.Empty));
			}

			set
			{
				myExcelValue = value;
			}
		}

		public CategoryNuggetContainer MyCategoryNuggetContainer { get; set; }

		public CalendarData[] CalendarDatas
		{
			get
			{
				if (calendarDatas != null)
				{
					// Returns a new array on each read, so changing the result leaves the stored
					// list unchanged.
					return calendarDatas.ToArray(typeof (CalendarData)) as CalendarData[];
				}

				return null;
			}

			set
			{
				calendarDatas = value == null ? null : new ArrayList(value);
			}
		}

		public Calendar.BalanceTypeEnum[] BalanceTypeEnums { get; set; }

		[DefaultValue (ContextType.Default)]
		public ContextType ContextType { get; set; }

		public DataType MyDataType
		{
			// This getter can change state. Once a non-None, non-empty Excel value is present, the
			// stored DataType is overwritten with Value. It stays Value even after the Excel value
			// is cleared, unless the setter or RevertFromValueType resets it.
			get {
				// A NuggetFolioCache that holds values is a value, whatever its stored DataType says.
				if (null != myExcelValue &&
					ExcelValue.ValueType.None != myExcelValue.MyValueType &&
					string.Empty != myExcelValue.MyValue)
				{
					myDataType = DataType.Value;
				}

				return myDataType;
			}

			set
			{
				myDataType = value;
			}
		}

		public IEnumerable<ElvaVio.OfficeConnect.Locations.Location> DependentLocations
		{
			get { return HasLabelSuppression ? MyLabelSuppression.DependentRows : Enumerable.Empty<ElvaVio.OfficeConnect.Locations.Location>(); }
		}

		public int Row
		{
			get { return LocationHelper.GetCellAddress(Location).Row; }
		}

		public int Column
		{
			get { return LocationHelper.GetCellAddress(Location).Column; }
		}

		/// <summary>Gets or sets the Globally Unique Identifier.
		/// </summary>
		public Guid Id
		{
			get
			{
				return id;
			}

			set
			{
				id = value;
			}
		}

		/// <summary>Gets or sets a value indicating whether [is design dirty]. This value will be set to <c>true </c> whenever this
		/// instance of <c>NuggetFolioCache</c> has to be evaluated again it is set to <c>false </c> after evaluation.
		/// </summary>
		/// <value><c>true </c> if [is design dirty]; otherwise, <c>false </c>.</value>
		public bool IsDesignDirty
		{
			get
			{
				return isDesignDirty;
			}

			set
			{
				isDesignDirty = value;
			}
		}

		/// <summary>
		/// This property is used to initiate a design sync.  It is especially useful to handle parses when there is a sequence
		/// issue to fix.
		/// </summary>
		public SuppressionAttributes MySuppressionAttributes
		{
			get
			{
				return suppressionAttributes;
			}

			set
			{
				suppressionAttributes = value;
			}
		}

		public string ExcelLinkId
		{
			get
			{
				return excelLinkId;
			}

			set
			{
				excelLinkId = value;
			}
		}

		#endregion

		#region IComparable Interface Declarations

		/// <summary>Implements IComparable interface.
		/// </summary>
		/// <param name="obj">Compare this object to another object</param>
		/// <returns>The comparison result of the locations of both objects</returns>
		public int CompareTo(object obj)
		{
			if (!(obj is NuggetFolioCache))
			{
				throw new ApplicationException("NuggetFolio CompareTo : not a  NuggetFolio");
			}
			else
			{
				NuggetFolioCache checkCache = (NuggetFolioCache) obj;
				return CompareTo(checkCache);
			}
		}

		public int CompareTo(NuggetFolioCache other)
		{
			// Ordering is by location only, so cells at the same location compare as 0 even when
			// their contents differ. A null argument throws.
			return Location.CompareTo(other.Location);
		}

		#endregion

		#region Public Methods

		public bool IsQueryNFC()
		{
			// Reads the backing field, not MyDataType, so the Excel value does not promote the
			// type here. A cell whose stored type is still MetaData or Label counts as a query
			// even if it already holds a value.
			return myDataType != DataType.Value && HasQueryMetaData();
		}

		public bool HasQueryMetaData()
		{
			return HasSourceMetaData()
				|| (MySuppressionAttributes?.HasQueryAttributes() ?? false)
				|| myLabelSuppression != null
				|| Label != null;
		}

		public bool HasExcelLinkingProperties()
		{
			return !string.IsNullOrEmpty(ExcelLinkId);
		}

		public bool HasLabelSuppression
		{
			get { return MyLabelSuppression != null; }
		}

		/// <summary>Check whether <c>mergeNFC </c> can be merged to the current instance of <c>NuggetFolioCache </c></summary>
		/// <param name="mergeNFC"><c>NuggetFolioCache </c> to check whether it can be merged to the current instance</param>
		/// <returns>True</c>, if the <c>mergeNFC </c> can be merged to the current instance of this <c>NuggetFolioCache</c> else <c>false</c>.</returns>
		public bool CanMergeDataTypes(NuggetFolioCache mergeNFC)
		{
			if (null == mergeNFC)
			{
				return false;
			}

			// We can't add a label to existing markup since Minerva would see both the NFC label and the cell as labels.
			// We can't use a label to overwrite existing markup because then there is no Minerva markup.
			// We can't overwrite a value because meta-data has to go somewhere. Values stop meta-data from being written.
			switch (myDataType)
			{
				case DataType.MetaData:
					return (mergeNFC.myDataType != DataType.Label) || mergeNFC.HasLabelSuppression;

				case DataType.Label:
					return (mergeNFC.myDataType != DataType.MetaData) || this.HasLabelSuppression;

				default:
					return true;
			}
		}

		/// <summary>Check whether this <c>NuggetFolioCache </c> is meta-data without any content.</summary>
		/// <returns><c>True</c>, if this instance holds no source meta-data, Excel link, suppression attributes or label suppression, else <c>false</c>.</returns>
		public bool IsEmpty()
		{
			// Only MetaData cells can be empty. Label and Value cells always return false.
			if (myDataType != DataType.MetaData)
			{
				return false;
			}

			return
				(!HasExcelLinkingProperties() && !HasSourceMetaData() && (MySuppressionAttributes == null) && (myLabelSuppression == null));
		}

		public void ReplaceNFC(NuggetFolioCache replaceNFC)
		{
			if (null == replaceNFC)
			{
				return;
			}

			// ReplaceNFC only overwrites members for which the incoming cell has a non-null value.
			// It never clears anything and never changes the data type or label suppression.
			lock (syncObject) 
			{
				if (null != replaceNFC.MyCategoryNuggetContainer)
				{
					MyCategoryNuggetContainer = Utilities.GetClone(replaceNFC.MyCategoryNuggetContainer);
				}

				if (null != replaceNFC.MySuppressionAttributes)
				{
					MySuppressionAttributes = replaceNFC.MySuppressionAttributes;
				}

				CleanUpMySuppressionAttributes();

				if (null != replaceNFC.Label)
				{
					Label = replaceNFC.Label;
				}

				// don't want to take a null excel value
				if (null != replaceNFC.myExcelValue)
				{
					myExcelValue = replaceNFC.myExcelValue;
				}

				// don't want to take a null excel link id
				if (null != replaceNFC.excelLinkId)
				{
					excelLinkId = replaceNFC.excelLinkId;
				}
			}
		}

		/// <summary>Merge <c>mergeNFC </c> with this instance of the <c>NuggetFolioCache</c></summary>
		/// <param name="mergeNFC"><c>NuggetFolioCache </c> to be merged</param>
		/// <exception cref="System.ApplicationException">Thrown when this instance of the NFC cant be merged with <c>mergeNFC </c></exception>
		public void MergeNFC(NuggetFolioCache mergeNFC)
		{
			if (null == mergeNFC)
			{
				return;
			}

			lock (syncObject)
			{
				if (!CanMergeDataTypes(mergeNFC))
				{
					string message = string.Format(
						CultureInfo.CurrentCulture,
						"Jalvono.MAX.Common.Data.NuggetFolioCache.MergeNFC threw. Can't add {0} to a NFC that is {1}.",
						mergeNFC.myDataType,
						myDataType);

					throw new ApplicationException(message);
				}
				else
				{
					// Merging adopts the incoming data type outright. CanMergeDataTypes must run
					// first, or a label could silently replace existing meta-data.
					myDataType = mergeNFC.myDataType;
				}

				// An incoming Excel value that is null or equal to ExcelValue.Empty leaves the
				// current one untouched. A non-empty value replaces an empty current value, and
				// otherwise the two values are merged.
				if ((null != mergeNFC.myExcelValue) && !mergeNFC.myExcelValue.Equals(ExcelValue.Empty))
				{
					if ((null == myExcelValue) || myExcelValue.Equals(ExcelValue.Empty))
					{
						myExcelValue = mergeNFC.myExcelValue;
					}
					else
					{
						myExcelValue.MergeExcelValues(mergeNFC.myExcelValue);
					}
				}

				// The FormattingProperties are defined at row, column, sheet, or workbook level. In
				// addition:
				// - Row, column, sheet, and workbook suppression formulas only go to the NFC 
				//		of the cell referenced in the suppression condition.
				// - All other NFC's (including NFC's with suppresion formulas) inherit the 
				//		suppression properties from above, ordered from least significant (row and
				//		column) to most significant (workbook).
				//
				// Therefore, a cell's justifcation, bordering and shading is defined by the one property
				// set defined at the row, column, sheet, or workbook level. Priority goes to the cell with
				// the suppression condition closest to it. The CDAssistLib.CDRangeOutputLib.Formatters
				// class is the hard-coded implementation of that rule.
				myLabelSuppression = mergeNFC.myLabelSuppression;

				// We expect either MyCategoryNuggetContainer or Label to exist but not both.
				if (mergeNFC.MyCategoryNuggetContainer != null)
				{
					// Do not add empty NuggetData objects. They will appear in Excel as empty LabelConexts.
					if (!mergeNFC.MyCategoryNuggetContainer.NuggetData.IsEmpty)
					{
						AddNuggetData(mergeNFC.MyCategoryNuggetContainer.NuggetData);
					}
				}
				else
				{
					Label = mergeNFC.Label;
				}

				// Two SuppressionAttributes objects could have been created
				// in 2 repeated parsings in a row. Avoid a nullptr exception,
				// and merge the data
				if (suppressionAttributes == null)
				{
					suppressionAttributes = mergeNFC.suppressionAttributes;
				}
				else if (mergeNFC.suppressionAttributes != null)
				{
					suppressionAttributes.Merge(mergeNFC.suppressionAttributes);
				}

				// merge the Excel link props
				if ((mergeNFC.excelLinkId != null) && (mergeNFC.excelLinkId != string.Empty))
				{
					excelLinkId = mergeNFC.excelLinkId;
				}

				// Runs after suppression attributes are merged. Default-valued attributes left on
				// a cell without a category container are dropped, as long as they are not a
				// manual override.
				CleanUpMySuppressionAttributes();

				// We changed the NFC, so we should regenerate the folio file even if the
				// contents of the excel book have not changed. This fixes the problem where
				// the meta-data stops working even the meta-data code has not changed. By
				// setting the design dirty bit when we scan and parse, we overwrite 
				// noPublishMarkups that were created in previous version of JalvonoExcelplugin.dll, 
				// fixing the merge NFC bug, and corrects the transition to foundations code (use 
				// the GSIRuleEngine instead of the earlier algorithms) simulataneously.
				if (null == Label)
				{
					IsDesignDirty = true;
				}
			}
		}

		public void UpdateLocation(ElvaVio.OfficeConnect.Locations.Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			Location = location;
		}

		public void UpdateDependentLocations(IEnumerable<ElvaVio.OfficeConnect.Locations.Location> locations)
		{
			// Throws on a null or empty sequence even when there is no label suppression to
			// update.
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", "locations");
			}

			if (HasLabelSuppression)
			{
				MyLabelSuppression.UpdateDependentRowLocations(locations);
			}
		}

		/// <summary>Adds a collection of <c>NuggetKey</c> that are independent of each other to the <c>NuggetFolioCache</c></summary>
		/// <param name="nuggetKey"><c>NuggetKey </c> to add</param>
		public void AddNuggetKey(NuggetKey nuggetKey)
		{
			if (MyCategoryNuggetContainer == null)
			{
				// Creates the container on first use with this key as its only dependent nugget.
				var nuggetData = new NuggetData {DependentNuggets = new[] {nuggetKey}};

				MyCategoryNuggetContainer = new CategoryNuggetContainer(nuggetData);
			}
			else
			{
				MyCategoryNuggetContainer.NuggetData.AddDependentNugget(nuggetKey);
			}
		}

		public void AddNuggetData(NuggetData nuggetData)
		{
			if (MyCategoryNuggetContainer == null)
			{
				MyCategoryNuggetContainer = new CategoryNuggetContainer(nuggetData);
			}
			else if (MyCategoryNuggetContainer.NuggetData.IsEmpty)
			{
				MyCategoryNuggetContainer.NuggetData = nuggetData;
			}
			else
			{
				MyCategoryNuggetContainer.NuggetData.AddNuggetData(nuggetData);
			}
		}

		public void RemoveHierarchyNode()
		{
			if (MyCategoryNuggetContainer != null)
			{
				MyCategoryNuggetContainer = null;
				CleanUpMySuppressionAttributes();
			}
		}

		#endregion

		#region Public Methods: ICloneable Interface Declarations

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns>A <c>NuggetFolioCache</c> copy of this NFC object</returns>
		public object Clone()
		{
			return new NuggetFolioCache(this);
		}
		
		#endregion

		#region Public Methods: Object Interface Overrides

		/// <summary>
		/// Returns a hash code for this object.
		/// </summary>
		/// <returns>Hash code of this <c>NuggetFolioCache</c> instance.</returns>
		public override int GetHashCode() {
			// We're using the type to serialize it. We don't change any of the values so the hash
			// code must stay the same. Otherwise, we will lose a new column every time we open a file
			// unless we Refresh All.
			return base.GetHashCode();
		}

		/// <summary>Check whether the object provided as the parameter is equal to this <c>NuggetFolioCache</c></summary>
		/// <param name="obj">Object to compare with</param>
		/// <returns>
		/// True, if <c>obj</c> is a <c>NuggetFolioCache</c> and its properties match all properties of this instance
		/// of <c>NuggetFolioCache</c>, else false.
		/// </returns>
		public override bool Equals(Object obj)
		{
			lock (syncObject)
			{	
				NuggetFolioCache testNuggetFolioCache = obj as NuggetFolioCache;

				if (testNuggetFolioCache == null)
				{
					return false;
				}

				if (!HasEquivalentMarkup(testNuggetFolioCache))
				{
					return false;
				}

				if (!Utilities.CheckEquals(Location, testNuggetFolioCache.Location))
				{
					return false;
				}

				if (!Utilities.CheckEquals(id, testNuggetFolioCache.id))
				{
					return false;
				}

				if (!Utilities.CheckEquals(isDesignDirty, testNuggetFolioCache.isDesignDirty))
				{
					return false;
				}

				if (!Utilities.CheckEquals(myExcelValue, testNuggetFolioCache.myExcelValue))
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Public Methods: INuggetFolioCacheFactory Interface Declarations

		public NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, ElvaVio.OfficeConnect.Locations.Location location)
		{
			// The key, type name and location arguments are not used. The result is a clone of
			// this cell with a fresh id.
			var nuggetFolioCache = Clone() as NuggetFolioCache;
			nuggetFolioCache.id = Guid.NewGuid();

			return nuggetFolioCache;
		}

		#endregion

		// ElvaVio specific methods.

		#region Public Methods: AI Specific

		#region Public Methods: Wizard Support

		/// <summary>
		/// Revert a value back to its origianla markup type
		/// </summary>
		/// <param name="clearExcelValue">True to clear excel value</param>
		/// <returns>returns true if revert was executed</returns>
		public bool RevertFromValueType(bool clearExcelValue)
		{
			if (clearExcelValue)
			{
				MyExcelValue = null;
			}

			// Prefer to use the metaData if one exists
			if (MyCategoryNuggetContainer != null)
			{
				myDataType = DataType.MetaData;
				IsDesignDirty = true;
				return true;
			}

			// Otherwise, revert back to the label type
			if (Label?.LabelDefinitions?.IsNullOrEmpty() == false)
			{
				myDataType = DataType.Label;
				IsDesignDirty = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Wrap the NuggetFolchCache in lighter weight <c>ReportPart</c>
		/// </summary>
		/// <returns>a new ReportPart</returns>
		public ReportPart ToReportPart()
		{
			// The label is preferred. When there is no label, the container's criteria are used,
			// which may be null.
			return new ReportPart(Location, ((IReportPartContent)Label ?? MyCategoryNuggetContainer?.NuggetData?.Criteria));
		}

		/// <summary>
		///  This method checks whether The current instances and the NuggetFolioCache instance contains the same tye of attribute
		///	 in the NuggetFolioCacheContainer.
		/// </summary>
		/// <param name="other"> The other <c>NuggetFolioCache</c> to check.</param>
		/// <returns> True, if the A <c>CategoryCriteriaDescriptor</c> object value of the current instance and the other
		/// <c>NuggetFolioCache</c> contains the same type of attribute. </returns>
		public bool HasTypesInCommonWith(NuggetFolioCache other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			// Returns false, rather than throwing, when either side lacks a container or criteria.
			if (MyCategoryNuggetContainer == null || other.MyCategoryNuggetContainer == null || (MyCategoryNuggetContainer?.NuggetData?.Criteria == null
				|| other.MyCategoryNuggetContainer?.NuggetData?.Criteria == null
				|| !MyCategoryNuggetContainer.NuggetData.Criteria.HasTypesInCommonWith(other.MyCategoryNuggetContainer.NuggetData.Criteria)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// This method removes the common types from the current instance and the NuggetFolioCache instance.
		/// </summary>
		/// <param name="nuggetFolioCache">The <c>NuggetFolioCache</c> instance to check.</param>
		public void RemoveTypesInCommonWith(NuggetFolioCache nuggetFolioCache)
		{
			if (nuggetFolioCache == null || nuggetFolioCache.MyCategoryNuggetContainer == null ||
				MyCategoryNuggetContainer == null)
			{
				return;
			}

			if (MyCategoryNuggetContainer?.NuggetData?.Criteria != null
				&& nuggetFolioCache.MyCategoryNuggetContainer?.NuggetData?.Criteria != null)
			{
				MyCategoryNuggetContainer.NuggetData.Criteria.RemoveTypesInCommonWith(nuggetFolioCache.MyCategoryNuggetContainer.NuggetData.Criteria);
			}
		}
		#endregion

		/// <summary>
		/// Uses the MyDataType getter, so a cell holding a value is never counted as having data.
		/// </summary>
		public bool HasData => MyDataType == DataType.MetaData && HasSourceMetaData();

		public void UpdateLocation(int rowDelta, int columnDelta, Guid sheetKey, string bookName)
		{
			UpdateLocation(
				new CellAddress(Row + rowDelta, Column + columnDelta),
				sheetKey,
				bookName);
		}

		public void UpdateLocation(CellAddress newAddress, Guid sheetKey, string bookName)
		{
			UpdateLocation(LocationHelper.GetLocationInfo(bookName, sheetKey, newAddress));
		}

		private void UpdateLocation(ElvaVio.OfficeConnect.Locations.ILocationInfo locationInfo)
		{
			// Routes the change through LocationManager instead of assigning Location, so the
			// shared location object is updated in place.
			LocationManager.Instance.UpdateLocation(Location, locationInfo);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Handles a self-closing element by skipping it. All properties then keep their
			// current values.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			reader.ReadStartElement();
			reader.MoveToContent();

			int? row = null;
			int? column = null;
			var isLocation = false;

			// reader.get_EOF will break.
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case DynamicLabelDefinitionElementName:
							MyDynamicLabelDefinition = new DynamicLabelDefinition();
							MyDynamicLabelDefinition.ReadXml(reader);
							break;

						case LabelElementName:
							Label = new ReportLabel();
							Label.ReadXml(reader);
							break;

						case "MyLabelSuppression":
							MyLabelSuppression = new LabelSuppression();
							MyLabelSuppression.ReadXml(reader);
							break;

						// Reads into the existing or on-demand Excel value instead of a new
						// instance.
						case ExcelValueElementName:
							MyExcelValue.ReadXml(reader);
							break;

						// Both the wrapped container element and the bare element are accepted.
						// WriteXml writes the bare form.
						case CategoryNuggetContainersElementName:
							reader.ReadStartElement();
							reader.MoveToContent();
							ReadCategoryNuggetContainer(reader);
							reader.ReadEndElement();
							break;

						case "CategoryNuggetContainer":
							ReadCategoryNuggetContainer(reader);
							break;

						case "CalendarDatas":
							CalendarDatas = reader.GetCollection("CalendarData", CalendarData.ReadFrom).ToArray();
							break;

						case "BalanceTypeEnums":
							BalanceTypeEnums = reader.GetCollection("BalanceTypeEnum", xmlReader => xmlReader.GetElementValue<Calendar.BalanceTypeEnum>()).ToArray();
							break;

						case "ContextType":
							ContextType = ReadValueIfNotEmpty<ContextType>(reader);
							break;

						case DataTypeElementName:
							// Goes through the setter, so a later Excel value element still
							// promotes the type on the next read of MyDataType.
							MyDataType = reader.GetElementValue<DataType>();
							break;

						case "Location":
							ReadLocation(reader);
							isLocation = true;
							break;

						case "Row":
							row = ReadValueIfNotEmpty<int>(reader);
							break;

						case "Column":
							column = ReadValueIfNotEmpty<int>(reader);
							break;

						case IdElementName:
							Id = reader.GetElementValue<Guid>();
							break;

						case IsDesignDirtyElementName:
							IsDesignDirty = reader.GetElementValue<bool>();
							break;

						case SuppressionAttributesElementName:
							ReadSuppressionAttributes(reader);
							break;

						case ExcelLinkIdElementName:
							ExcelLinkId = reader.ReadElementString();
							break;

						default:
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Skip();
				}
				reader.MoveToContent();
			}

			// We can't read the end element if we didn't call Read in the loop above.
			reader.ReadEndElement();

			// When no Location element is present, the location is rebuilt from Row and Column.
			// Only a row gives a row location, only a column gives a column location, both give a
			// cell on an empty sheet, and neither gives an empty cell location.
			if (!isLocation)
			{
				CreateLocation(row, column);
			}
		}

		private void ReadCategoryNuggetContainer(XmlReader reader)
		{
			MyCategoryNuggetContainer = new CategoryNuggetContainer();
			MyCategoryNuggetContainer.ReadXml(reader);
		}

		/// <summary>
		/// An empty Row or Column element yields 0 rather than null, so it still counts as present.
		/// </summary>
		private void CreateLocation(int? row, int? column)
		{
			if (row != null || column != null)
			{
				if (row == null)
				{
					Location = LocationManager.Instance.CreateLocation(new ColumnLocationInfo(column.Value));
				}
				else if (column == null)
				{
					Location = LocationManager.Instance.CreateLocation(new RowLocationInfo(row.Value));
				}
				else
				{
					Location = LocationManager.Instance.CreateLocation(
						LocationHelper.GetCellLocationInfo(null,
							SheetInfo.Empty,
							new CellAddress(row.Value, column.Value)));
				}
			}
			else
			{
				Location = LocationHelper.GetLocation(null, Guid.Empty, CellAddress.Empty);
			}
		}

		private void ReadLocation(XmlReader reader)
		{
			var typeName = reader.GetAttribute("type");
			if (typeName != null)
			{
				var locationInfoIdentity = new SpreadsheetLocationInfoIdentity(typeName);
				Location = LocationManager.Instance.CreateEmptyLocation(locationInfoIdentity);
				Location.ReadXml(reader);

				// Steps past a Location end tag that Location.ReadXml may leave unconsumed, so the
				// main loop does not stop early.
				if (reader.Name == "Location")
				{
					reader.Read();
				}
			}
			else
			{
				// we need to preserve backward compat with the locations written before V10.0

				var serializer = new LocationSerializer();
				serializer.ReadXml(reader);
				Location = serializer.ToLocation();
			}
		}

		private void ReadSuppressionAttributes(XmlReader reader)
		{
			MySuppressionAttributes = new SuppressionAttributes();
			MySuppressionAttributes.ReadXml(reader);
		}

		private static T ReadValueIfNotEmpty<T>(XmlReader reader) where T : struct
		{
			if (!reader.IsEmptyElement)
			{
				return reader.GetElementValue<T>();
			}
			
			// there should already be a "<Element></Element>" or "<Element/>", so we need to skip the Start Element node
			reader.Skip();
			return default(T);
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			MyDynamicLabelDefinition?.WriteXml(writer, DynamicLabelDefinitionElementName);

			if (Label != null)
			{
				writer.WriteStartElement(LabelElementName);
				Label.WriteXml(writer);
				writer.WriteEndElement();
			}

			// Label suppression without dependent rows is not written, so it reads back as null.
			if (MyLabelSuppression != null && MyLabelSuppression.HasDependentRows)
			{
				writer.WriteStartElement("MyLabelSuppression");
				MyLabelSuppression.WriteXml(writer);
				writer.WriteEndElement();
			}

			// Only the field is written, so an Excel value that was never created produces no
			// element.
			myExcelValue?.WriteXml(writer, ExcelValueElementName);

			if (MyCategoryNuggetContainer != null)
			{
				writer.WriteStartElement("CategoryNuggetContainer");
				MyCategoryNuggetContainer.WriteXml(writer);
				writer.WriteEndElement();
			}

			// Writes the promoted type from the MyDataType getter. A cell holding a value is saved
			// as Value.
			writer.WriteEnumStringElement(DataTypeElementName, MyDataType);

			((LocationSerializer) Location)?.WriteXml(writer);

			writer.WriteElementString(IdElementName, XmlConvert.ToString(Id));
			writer.WriteElementString(IsDesignDirtyElementName, XmlConvert.ToString(IsDesignDirty));
			MySuppressionAttributes?.WriteXml(writer, SuppressionAttributesElementName);
			// Always written, even when empty, so it reads back as an empty string.
			writer.WriteElementString (ExcelLinkIdElementName, ExcelLinkId);
		}

		#endregion

		#region Private Methods

		private bool HasEquivalentMarkup(NuggetFolioCache other)
		{
			if (!Utilities.CheckEquals(MyCategoryNuggetContainer, other.MyCategoryNuggetContainer))
			{
				return false;
			}

			if (!Utilities.CheckEquals(myDataType, other.myDataType))
			{
				return false;
			}

			if (!Utilities.CheckEquals(Label, other.Label))
			{
				return false;
			}

			if (!Utilities.CheckEquals(suppressionAttributes, other.suppressionAttributes))
			{
				return false;
			}

			return Utilities.CheckEquals(myLabelSuppression, other.myLabelSuppression);
		}

		private bool HasSourceMetaData()
		{
			return MyCategoryNuggetContainer?.IsEmpty() == false;
		}

		/// <summary>
		/// Drops suppression attributes only when all of these hold: there is no category
		/// container, the attributes are not a manual override, and they equal a freshly
		/// constructed SuppressionAttributes. Anything else is kept.
		/// </summary>
		private void CleanUpMySuppressionAttributes()
		{
			if (MyCategoryNuggetContainer != null)
			{
				return;
			}

			if (MySuppressionAttributes == null)
			{
				return;
			}

			if (MySuppressionAttributes.ManualOverride)
			{
				return;
			}

			var checkMySuppressionAttributes = new SuppressionAttributes();
			if (!suppressionAttributes.Equals((checkMySuppressionAttributes)))
			{
				return;
			}

			suppressionAttributes = null;
		}

		/// <summary>Clone this <c>NuggetFolioCache</c>
		/// </summary>
		/// <param name="src">Source <c>NuggetFolioCache</c> to clone</param>
		public NuggetFolioCache(NuggetFolioCache src)
		{
			// Copy constructor behind Clone. Location, label suppression, label, suppression
			// attributes, Excel value and category container are cloned, so later edits to the
			// copy do not reach the source. The dynamic label definition, calendar data, balance
			// types and context type are not copied and stay at their defaults.
			id = src.id;
			Location = src.Location?.DeepClone();
			isDesignDirty = src.isDesignDirty;
			myDataType = src.myDataType;
			myLabelSuppression = Utilities.GetClone(src.myLabelSuppression);
			Label = src.Label?.DeepClone() as ReportLabel;
			suppressionAttributes = Utilities.GetClone(src.suppressionAttributes);
			myExcelValue = Utilities.GetClone(src.myExcelValue);
			MyCategoryNuggetContainer = Utilities.GetClone(src.MyCategoryNuggetContainer);
			excelLinkId = src.excelLinkId;
		}

		/// <summary>Initializes a new instance of the <c>NuggetFolioCache</c> class.</summary>
		// C# Reflection is unreliable if we don't make these parameterless constructors public.
		public NuggetFolioCache()
		{
		}

		#endregion

		#region Private Fields
		private readonly object syncObject = new object();
		private NuggetFolioCache.DataType myDataType;
		private bool isDesignDirty;

		private Guid id = Guid.NewGuid();

		// equals overridden to compare these objects by value.
		private SuppressionAttributes suppressionAttributes;

		private string excelLinkId = string.Empty;

		private DynamicLabelDefinition myDynamicLabelDefinition;

		private LabelSuppression myLabelSuppression;

		// equals overridden to compare by value.
		private ExcelValue myExcelValue;

		// We use an ArrayList to serialize this object using SmartStorage.Table because they don't serialize
		// a CalendarData array properly. Their algorithm does not produce unique DB field names when the
		// array has more than one element.
		private ArrayList calendarDatas;

		#endregion
	}
}
