using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Common;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Linking;
namespace Jalvono.MAX.Common.Data
{
  /// <summary>is object to hold the persisted properties of a folio</summary>
  [Serializable]
  public class FolioProperties : ICloneable
  {
    /// <summary>
    /// Kept out of binary serialization so the list itself is never written; OnSerializingMethod
    /// copies it into BinarySerializedContentSections and OnDeserializedMethod rebuilds it from
    /// that array.
    /// </summary>
    [NonSerialized]
    private List<ContentSection> contentSections = new List<ContentSection>();

    private string name = string.Empty;

    private string description = string.Empty;

    private byte[] folioSheetInfo;

    /// <summary>
    /// Defaults to today's date with no time part, matching the FolioDate setter, which always
    /// drops the time.
    /// </summary>
    private DateTime folioDate = DateTime.Now.Date;

    private DateTime folioDataRequestTimeStamp = DateTime.MinValue;

    private bool areDatesDefaultRelative = true;

    /// <summary>
    /// Only holds data while a binary serialization pass runs; it is set just before writing and
    /// cleared after reading.
    /// </summary>
    private ContentSection[] BinarySerializedContentSections;

    private Guid defaultSheetKey = Guid.Empty;

    private NuggetKey hierarchy = NuggetKey.Empty;

    private bool allowAutofitColumns = true;

    private FolioLinks myLinks = new FolioLinks();

    private bool clearDataOnSave = true;

    private bool checkIfClearData = true;

    private string defaultBlockText = "n/a";

    private bool hideRowsNoData = true;

    private bool hideColsNoData = false;

    private bool hideZeroBalanceRows = true;

    private bool hideZeroBalanceCols = false;

    private SignificantDigits myAdditionalSignificantDigits = SignificantDigits.Two;

    /// <summary>
    /// Initializes a new instance of the <see cref="FolioProperties"/> class.
    /// </summary>
    public FolioProperties()
    {
    }

    /// <summary>
    /// Gets or sets the <see cref="InstanceIdentity"/>
    /// </summary>
    public InstanceIdentity InstanceIdentity { get; set; }

    /// <summary>
    /// Gets or sets the name of this <see cref="FolioProperties"/>.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets or sets the description for this <see cref="FolioProperties"/>
    /// </summary>
    public string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        this.description = value;
      }
    }

    /// <summary>
    /// Gets or sets the base64 encoded zip of the folio's sheet info
    /// </summary>
    public byte[] FolioSheetInfo
    {
      get
      {
        return this.folioSheetInfo;
      }
      set
      {
        this.folioSheetInfo = value;
      }
    }

    /// <summary>
    /// Gets or sets the Default folio date.
    /// </summary>
    public DateTime FolioDate
    {
      get
      {
        return this.folioDate;
      }
      set
      {
        // Only the date part is kept, so a value of 14:30 on a given day is stored as midnight of
        // that day.
        this.folioDate = value.Date;
      }
    }

    /// <summary>
    /// Gets or sets the ReportingAccountingPeriod server date when this folio was last refreshed.  Used to trigger prompting
    /// for dynamic folios that have no parameters in the hierarchy and no time-sensitive keytypes in the XS Options.
    /// 
    /// N.B. This is tracked internally by Folio objects -- don't set this from outside!
    /// </summary>
    public DateTime FolioDataRequestTimeStamp
    {
      get
      {
        return this.folioDataRequestTimeStamp;
      }
      set
      {
        this.folioDataRequestTimeStamp = value;
      }
    }

    /// <summary>
    /// Gets or sets the AreDatesDefaultRelative.
    /// </summary>
    public bool AreDatesDefaultRelative
    {
      get
      {
        return this.areDatesDefaultRelative;
      }
      set
      {
        this.areDatesDefaultRelative = value;
      }
    }

    /// <summary>
    /// Gets or sets the content sections of a folio.
    /// </summary>
    [XmlIgnore]
    public List<ContentSection> ContentSections
    {
      get
      {
        return this.contentSections;
      }
      set
      {
        this.contentSections = value;
      }
    }

    /// <summary>
    /// Gets or sets the content sections of a folio.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public ContentSection[] XMLSerializedContentSections
    {
      // XmlSerializer reads and writes the sections through this array copy; the getter throws if
      // ContentSections has been set to null, and so does the setter when given null.
      get
      {
        return this.contentSections.ToArray();
      }
      set
      {
        this.contentSections = new List<ContentSection>(value);
      }
    }

    /// <summary>
    /// Gets or sets the MyDefaultSheetKey property of the folio.
    /// </summary>
    public Guid DefaultSheetKey
    {
      get
      {
        return this.defaultSheetKey;
      }
      set
      {
        this.defaultSheetKey = value;
      }
    }

    /// <summary>
    /// Gets or sets the hierarchy of this <see cref="FolioProperties"/>.
    /// </summary>
    public NuggetKey Hierarchy
    {
      get
      {
        return this.hierarchy;
      }
      set
      {
        this.hierarchy = value;
      }
    }

    /// <summary>
    /// Prevent serialization if the Hierarchy is empty. We only want to serialize whats needed.
    /// </summary>
    public bool ShouldSerializeHierarchy()
    {
      // The comparison relies on NuggetKey.Empty, so a hierarchy equal to it is left out of the
      // XML and stays at its default when read back.
      return !this.hierarchy.Equals(NuggetKey.Empty);
    }

    /// <summary>
    /// If we need Cell Level Approval, we need to enable Parameters..
    /// </summary>
    public bool AreParametersEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="FolioProperties"/>
    /// allows autoconform column widths.
    /// </summary>
    public bool AllowAutofitColumns
    {
      get
      {
        return this.allowAutofitColumns;
      }
      set
      {
        this.allowAutofitColumns = value;
      }
    }

    /// <summary>
    /// Gets or sets MyLinks
    /// </summary>
    public FolioLinks MyLinks
    {
      get
      {
        return this.myLinks;
      }
      set
      {
        this.myLinks = value;
      }
    }

    /// <summary>
    /// Gets or sets ClearDataOnSave
    /// </summary>
    [XmlIgnore]
    public bool ClearDataOnSave
    {
      get
      {
        return this.clearDataOnSave;
      }
      set
      {
        this.clearDataOnSave = value;
      }
    }

    /// <summary>
    /// Gets or sets CheckIfClearData
    /// </summary>
    [XmlIgnore]
    public bool CheckIfClearData
    {
      get
      {
        return this.checkIfClearData;
      }
      set
      {
        this.checkIfClearData = value;
      }
    }

    /// <summary>
    /// Gets or sets the default currency type shown when a node is used on the folio
    /// </summary>
    public DefaultCurrencyType DefaultCurrencyType { get; set; } = DefaultCurrencyType.UseLevelCurrency;

    /// <summary>
    /// Gets or sets the text block that is shown when the rounding is set so high that the balance becomes
    /// zero as well, but not exactly zero.
    /// </summary>
    public string DefaultBlockText
    {
      get
      {
        return this.defaultBlockText;
      }
      set
      {
        this.defaultBlockText = value;
      }
    }

    /// <summary>
    /// Gets or sets the Hide Rows No Data value 
    /// </summary>
    public bool HideRowsNoData
    {
      get
      {
        return this.hideRowsNoData;
      }
      set
      {
        this.hideRowsNoData = value;
      }
    }

    /// <summary>
    /// Gets or sets the Hide Columns No Data value 
    /// </summary>
    public bool HideColsNoData
    {
      get
      {
        return this.hideColsNoData;
      }
      set
      {
        this.hideColsNoData = value;
      }
    }

    /// <summary>
    /// Gets or sets the Hide Zero Balance Rows value 
    /// </summary>
    public bool HideZeroBalanceRows
    {
      get
      {
        return this.hideZeroBalanceRows;
      }
      set
      {
        this.hideZeroBalanceRows = value;
      }
    }

    /// <summary>
    /// Gets or sets the Hide Zero Balance Cols value 
    /// </summary>
    public bool HideZeroBalanceCols
    {
      get
      {
        return this.hideZeroBalanceCols;
      }
      set
      {
        this.hideZeroBalanceCols = value;
      }
    }

    /// <summary>
    /// Gets or sets Display Zero For No Data value.
    /// </summary>
    public bool DisplayZeroForNoData { get; set; }

    /// <summary>
    /// Never serialize, only used for setting the backing field. Use RoundTo.
    /// </summary>
    public RoundTo? MyRoundTo
    {
      // The getter always returns null and ShouldSerializeMyRoundTo always returns false, so this
      // property never writes anything; it only turns an incoming RoundTo value into a Rounding
      // through Utilities.ConvertToRounding.
      get
      {
        return null;
      }
      set
      {
        if (value.HasValue)
        {
          // A null value leaves RoundTo unchanged.
          this.RoundTo = Utilities.ConvertToRounding(value.Value);
        }
      }
    }

    /// <summary>
    /// RoundTo is excluded from XML because RoundToInt32 writes the same value under the element
    /// name "RoundTo".
    /// </summary>
    [XmlIgnore]
    public Rounding RoundTo { get; set; } = Rounding.TwoSignificantDigits;

    /// <summary>
    /// Indicates whether the myRoundTo property should be serialized
    /// at all.
    /// </summary>
    public bool ShouldSerializeMyRoundTo()
    {
      return false;
    }

    /// <summary>
    /// Binary serialized MyRoundTo to keep old documents backwards compatible
    /// </summary>
    [XmlElement("RoundTo")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public int RoundToInt32
    {
      get
      {
        // The value is stored as the plain integer of the enum, so the numeric values of Rounding
        // must not change or saved documents will read back as a different rounding.
        return (int)this.RoundTo;
      }

      set
      {
        this.RoundTo = (Rounding)value;
      }
    }


    /// <summary>
    /// Gets or sets MyAdditionalSignificantDigits
    /// </summary>
    public SignificantDigits MyAdditionalSignificantDigits
    {
      get
      {
        return this.myAdditionalSignificantDigits;
      }
      set
      {
        this.myAdditionalSignificantDigits = value;
      }
    }

    /// <summary>On serializing</summary>
    /// <param name="context">The context.</param>
    [System.Runtime.Serialization.OnSerializing]
    internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
    {
      // Copies the live list into the array that binary serialization writes, since the list field
      // itself is not serialized.
      this.BinarySerializedContentSections = this.ContentSections.ToArray();
    }

    /// <summary>On deserialized</summary>
    /// <param name="context">The context.</param>
    [System.Runtime.Serialization.OnDeserialized]
    internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
    {
      // When the stream holds no array the list keeps its initializer value.
      if (this.BinarySerializedContentSections != null)
      {
        this.ContentSections = new List<ContentSection>(this.BinarySerializedContentSections);
      }

      // Cleared so the array does not hold references once the list has been rebuilt.
      this.BinarySerializedContentSections = null;
    }



    /// <summary>
    /// Overrides the base method
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns>True if equal</returns>
    public override bool Equals(object obj)
    {
      FolioProperties copy = obj as FolioProperties;
      if (copy == null)
      {
        return false;
      }

      if (this.description != copy.description)
      {
        return false;
      }

      if (this.DefaultCurrencyType != copy.DefaultCurrencyType)
      {
        return false;
      }

      if (this.defaultBlockText != copy.defaultBlockText)
      {
        return false;
      }

      if (this.folioDate != copy.folioDate)
      {
        return false;
      }

      if (this.clearDataOnSave != copy.clearDataOnSave)
      {
        return false;
      }

      if (this.checkIfClearData != copy.checkIfClearData)
      {
        return false;
      }

      if (this.hideColsNoData != copy.hideColsNoData)
      {
        return false;
      }

      if (this.hideRowsNoData != copy.hideRowsNoData)
      {
        return false;
      }

      if (this.DisplayZeroForNoData != copy.DisplayZeroForNoData)
      {
        return false;
      }

      if (this.name != copy.name)
      {
        return false;
      }

      if (this.hideZeroBalanceCols != copy.hideZeroBalanceCols)
      {
        return false;
      }

      if (this.hideZeroBalanceRows != copy.hideZeroBalanceRows)
      {
        return false;
      }

      // Hierarchy and AreParametersEnabled are not compared, so two instances that differ only in
      // those still count as equal.
      if (!Utilities.CheckEquals(this.ContentSections, copy.ContentSections))
      {
        return false;
      }

      if (this.defaultSheetKey != copy.defaultSheetKey)
      {
        return false;
      }

      if (this.folioDataRequestTimeStamp != copy.folioDataRequestTimeStamp)
      {
        return false;
      }

      if (this.areDatesDefaultRelative != copy.areDatesDefaultRelative)
      {
        return false;
      }

      if (this.RoundTo != copy.RoundTo)
      {
        return false;
      }

      if (this.myAdditionalSignificantDigits != copy.myAdditionalSignificantDigits)
      {
        return false;
      }

      if (this.allowAutofitColumns != copy.allowAutofitColumns)
      {
        return false;
      }

      if (!Utilities.CheckEquals(this.MyLinks, copy.MyLinks))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gets the hashcode.
    /// </summary>
    /// <returns>HashCode.</returns>
    public override int GetHashCode()
    {
      // Uses reference identity, so equal instances can have different hash codes; this type does
      // not work as a key in a hash-based collection.
      return base.GetHashCode();
    }

    /// <summary>
    /// Copies the object
    /// </summary>
    /// <returns>Copied object</returns>
    public object Clone()
    {
      // Returns a copy made by the copy constructor, in which InstanceIdentity keeps its default.
      return new FolioProperties(this);
    }

    /// <summary>
    /// Copy constructor used by Clone
    /// </summary>
    /// <param name="copy">Object to copy</param>
    protected FolioProperties(FolioProperties copy)
    {
      this.name = copy.name;
      this.description = copy.description;
      this.defaultBlockText = copy.defaultBlockText;
      this.areDatesDefaultRelative = copy.areDatesDefaultRelative;
      this.folioDate = copy.folioDate;
      this.hideColsNoData = copy.hideColsNoData;
      this.hideRowsNoData = copy.hideRowsNoData;
      this.clearDataOnSave = copy.clearDataOnSave;
      this.checkIfClearData = copy.checkIfClearData;
      this.hideZeroBalanceRows = copy.hideZeroBalanceRows;
      this.hideZeroBalanceCols = copy.hideZeroBalanceCols;
      this.DisplayZeroForNoData = copy.DisplayZeroForNoData;

      if (copy.folioSheetInfo != null)
      {
        this.folioSheetInfo = new byte[copy.folioSheetInfo.Length];
        // The byte array is duplicated, so changing the clone's bytes leaves the source unchanged.
        System.Array.Copy(copy.folioSheetInfo, 0, this.folioSheetInfo, 0, copy.folioSheetInfo.Length);
      }

      if (copy.ContentSections != null && copy.ContentSections.Count > 0)
      {
        // Only the list is new; the ContentSection objects are the same references as in the
        // source.
        this.ContentSections.AddRange(copy.ContentSections);
      }

      if (copy.MyLinks != null)
      {
        // When the source links are null the clone keeps a fresh empty FolioLinks rather than
        // null.
        this.MyLinks = copy.MyLinks.Clone() as FolioLinks;
      }

      this.defaultSheetKey = copy.defaultSheetKey;
      this.hierarchy = copy.hierarchy;
      this.folioDataRequestTimeStamp = copy.folioDataRequestTimeStamp;
      this.RoundTo = copy.RoundTo;
      this.myAdditionalSignificantDigits = copy.myAdditionalSignificantDigits;
      this.allowAutofitColumns = copy.allowAutofitColumns;
      this.AreParametersEnabled = copy.AreParametersEnabled;
      this.DefaultCurrencyType = copy.DefaultCurrencyType;
      
    }
  }
}
