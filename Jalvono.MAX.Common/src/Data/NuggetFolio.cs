using System;
using System.Collections;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Resources;
using ElvaVio.Common;
namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  /// Contains the necessary information to construct/represent a dynamic folio
  /// </summary>
  /// <seealso cref="ICompressibleObject"/>
  public class NuggetFolio : BaseFolio, ICloneable, ICompressibleObject, IFolio
  {
    #region Fields

    /// <summary>
    /// The dynamic folio cache.
    /// Contains all the data needed by the server/client to rebuild this folio
    /// (without all the heavy storage needed to save a fromula as well as the data).
    /// </summary>
    private NuggetFolioCache nuggetFolioData;

    /// <summary>
    /// A new folio always starts with one design sheet, whose name comes from the string resource
    /// with "1" filled in.
    /// </summary>
    private DesignSheetInfo[] designSheets =
        new DesignSheetInfo[] 
        { 
            new DesignSheetInfo( string.Format( StringResourceUtility.GetString("Jalvono.Max.Common.Data.DesignSheetName"), "1") ) 
        };

    private FolioResult folioResultData = new FolioResult();

    private readonly object designSheetsLock = new object();
    #endregion

    /// <summary>
    /// Gets the nugget folio data needed to rebuild this folio (without formulas and data)
    /// </summary>
    public NuggetFolioCache MyNuggetFolioData
    {
      get
      {
        return this.nuggetFolioData;
      }
      set
      {
        this.nuggetFolioData = value;
      }
    }

    /// <summary>
    /// Overrides the Base Folio MyFolioProperties
    /// </summary>
    [XmlElement("MyFolioProperties")]
    public override FolioProperties MyFolioProperties
    {
      get
      {
        return base.MyFolioProperties;
      }
      set
      {
        base.MyFolioProperties = value;
      }
    }

    /// <summary>
    /// Gets or sets the design sheets
    /// </summary>
    public DesignSheetInfo[] DesignSheets
    {
      get { return this.designSheets; }
      set { this.designSheets = value; }
    }

    /// <summary>
    /// Gets or sets the folio result data
    /// </summary>
    public override FolioResult FolioResultData
    {
      get
      {
        return this.folioResultData;
      }
      set
      {
        this.folioResultData = value;
      }
    }

    /// <summary>
    /// Tries to get the sheet.
    /// </summary>
    /// <param name="sheetKey">The sheet key.</param>
    /// <param name="designSheet">The design sheet.</param>
    /// <returns>True if found</returns>
    public override bool TryGetDesignSheet(Guid sheetKey, out BaseDesignSheetInfo designSheet)
    {
      DesignSheetInfo sheet;

      bool result = this.TryGetSheet(sheetKey, out sheet);

      designSheet = sheet;

      return result;
    }

    /// <summary>
    /// Tries the get sheet.
    /// </summary>
    /// <param name="sheetKey">The sheet key.</param>
    /// <param name="designSheet">The design sheet.</param>
    /// <returns>True if it exists</returns>
    protected bool TryGetSheet(Guid sheetKey, out DesignSheetInfo designSheet)
    {
      designSheet = null;

      // The lock is taken on a dedicated object, so it stays the same while Add and Remove swap in
      // a new array.
      lock (this.designSheetsLock)
      {
        // The array must stay sorted by DesignSheetInfo's order for this search.
        int index = Array.BinarySearch<DesignSheetInfo>(DesignSheets, new DesignSheetInfo(sheetKey));
        if (index >= 0)
        {
          designSheet = DesignSheets[index];
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Adds a design sheet.
    /// </summary>
    public void AddDesignSheet( DesignSheetInfo designSheet )
    {
        lock (this.designSheetsLock)
        {
            int index = Array.BinarySearch<DesignSheetInfo>(DesignSheets, designSheet);
            if (index >= 0)
            {
                // An existing sheet with the same key is replaced in place, so the array keeps its
                // length.
                DesignSheets[index] = designSheet;
            }
            else
            {
                ArrayList temp = new ArrayList(DesignSheets);
                temp.Insert(~index, designSheet);

                // A new array is built with the sheet at its sorted position, so the order the
                // searches need is kept.
                this.DesignSheets = temp.ToArray(typeof(DesignSheetInfo)) as DesignSheetInfo[];
            }
        }
    }

    /// <summary>
    /// Removes the design sheet.
    /// </summary>
    /// <param name="sheetKey">The sheet key.</param>
    public void RemoveDesignSheet( Guid sheetKey )
    {
        lock (this.designSheetsLock)
        {
            int index = Array.BinarySearch<DesignSheetInfo>(DesignSheets, new DesignSheetInfo(sheetKey));
            if (index >= 0)
            {
                // A book always keeps at least one design sheet; removing a key that is not
                // present does nothing.
                if (DesignSheets.Length == 1)
                {
                    throw new ApplicationException("You can't remove the last design sheet from the book");
                }

                ArrayList temp = new ArrayList(DesignSheets);
                temp.RemoveAt(index);

                this.DesignSheets = temp.ToArray(typeof(DesignSheetInfo)) as DesignSheetInfo[];
            }
        }
    }

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NuggetFolio"/> class.
    /// </summary>
    /// <param name="name">The name of the folio.</param>
    /// <param name="aauId">The aau id.</param>
    public NuggetFolio(string name, byte aauId)
        : base(name, aauId)
    {
        Info.MyObjectType = ObjectType.DynamicFolio;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="NuggetFolio"/> class.
    /// </summary>
    /// <param name="key">Key of folio.</param>
    public NuggetFolio(NuggetKey key)
      : base(key)
    {
        Info.MyObjectType = ObjectType.DynamicFolio;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NuggetFolio"/> class.
    /// </summary>
    /// <param name="info">NuggetInfo.</param>
    public NuggetFolio(NuggetInfo info)
      : base(info)
    {
        Info.MyObjectType = ObjectType.DynamicFolio;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NuggetFolio"/> class.
    /// </summary>
    public NuggetFolio()
    {
        Info.MyObjectType = ObjectType.DynamicFolio;
    }

    #endregion

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="copy">NuggetFolio object to copy.</param>
    protected NuggetFolio(NuggetFolio copy)
      : base(copy)
    {
      // Deep copies the cache, the properties, each design sheet and the results, so editing the
      // clone leaves the source unchanged.
      this.nuggetFolioData = Utilities.GetClone<NuggetFolioCache>(copy.nuggetFolioData);
      this.MyFolioProperties = Utilities.GetClone<FolioProperties>(copy.MyFolioProperties);
      this.DesignSheets = Utilities.CloneArray(copy.DesignSheets, typeof(DesignSheetInfo)) as DesignSheetInfo[];
      // Throws when the source's FolioResultData is null.
      this.folioResultData = copy.folioResultData.Clone() as FolioResult;
    }

    /// <summary>
    /// Equals operation
    /// </summary>
    /// <param name="obj">The object to compare.</param>
    /// <returns>True if equal.</returns>
    public override bool Equals(object obj)
    {
      NuggetFolio compare = obj as NuggetFolio;
      if (compare == null)
      {
        return false;
      }

      // Throws a NullReferenceException when this folio's properties are null.
      if (!this.MyFolioProperties.Equals(compare.MyFolioProperties))
      {
        return false;
      }

      if (!Utilities.CheckEquals(this.nuggetFolioData, compare.nuggetFolioData))
      {
        return false;
      }

      if (!Utilities.CheckEquals(this.designSheets, compare.designSheets))
      {
        return false;
      }

      if (!this.folioResultData.Equals(compare.folioResultData))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Get the Hash Code.
    /// </summary>
    /// <returns>hash code.</returns>
    public override int GetHashCode()
    {
      // Reference-based hash, so it is not consistent with Equals.
      return base.GetHashCode();
    }

    /// <summary>
    /// This method will copy the NuggetFolio
    /// </summary>
    /// <returns>copied object.</returns>
    public override object Clone()
    {
      return new NuggetFolio(this);
    }

    #region INugget Impl

    /// <summary>
    /// Returns the type of this Folio
    /// </summary>
    [XmlIgnore]
    public ObjectType MyObjectType
    {
        get { return this.MyNuggetInfo.MyObjectType; }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name</value>
    [XmlIgnore]
    public string Name
    {
        get { return this.Info.Name; }
    }

    #endregion

      /// <summary>
      /// A new Guid is made for each instance, clones included, and is never serialized, so it does
      /// not survive saving and loading.
      /// </summary>
      [XmlIgnore]
      public Guid Id { get; } = Guid.NewGuid();
  }
}
