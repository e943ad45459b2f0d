using System;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  /// A nugget object is the basic unit of information that is stored in the database. 
  /// It can be a Book, Data Element (rows or columns), Metadata (description language), agent (comment), etc.
  /// 
  /// The Nugget Base class contains everything describing the nugget, but not the actual data elements, which will
  /// be stored by the inherited classes.
  /// </summary>
  [Serializable]
  public abstract class Nugget : INugget, ICollectableDataObject, IObjectInfoOwner
  {
    // data.
    private NuggetInfo info;

    /// <summary>
    /// Clones the Nugget object
    /// </summary>
    /// <returns>Nugget object.</returns>
    public abstract object Clone();

    #region properties

    /// <summary>
    /// Gets or sets info for the nugget.
    /// </summary>
    public NuggetInfo Info
    {
      get
      {
        return this.info;
      }

      set
      {
        this.info = value;
      }
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Nugget"/> class.
    /// </summary>
    /// <param name="name">The name of the nugget.</param>
    /// <param name="aauId">The aau id.</param>
    public Nugget(string name, byte aauId)
    {
      NuggetKey key = new NuggetKey(name);

      // The key is built from the name alone; the category id constructor takes another route
      // through NuggetInfo(name, aauId).
      this.info = new NuggetInfo(key, aauId);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Nugget"/> class.
    /// </summary>
    /// <param name="name">The name of the nugget.</param>
    /// <param name="aauId">The aau id.</param>
    /// <param name="categoryId">The category id</param>
    public Nugget(string name, byte aauId, ushort categoryId)
    {
      this.info = new NuggetInfo(name, aauId);
      this.info.CategoryId = categoryId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Nugget"/> class.
    /// </summary>
    /// <param name="key">The key of the nugget.</param>
    public Nugget(NuggetKey key)
    {
      this.info = new NuggetInfo(key);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Nugget"/> class.
    /// </summary>
    /// <param name="info">The info of the nugget.</param>
    public Nugget(NuggetInfo info)
    {
      // Stores the given instance without copying, so the caller and this nugget share it.
      this.info = info;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Nugget"/> class.
    /// </summary>
    public Nugget()
    {
      this.info = new NuggetInfo();
    }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="copy">Nugget object.</param>
    public Nugget(Nugget copy)
    {
      // Throws when the source info is null.
      this.info = copy.info.Clone() as NuggetInfo;
    }

    /// <summary>
    /// Equals override.
    /// </summary>
    /// <param name="obj">temp object to check equivelance.</param>
    /// <returns>true if objs are equal.</returns>
    public override bool Equals(object obj)
    {
      Nugget compare = obj as Nugget;
      if (compare == null)
      {
        return false;
      }

      if (!this.info.Equals(compare.info))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gets the hashcode.
    /// </summary>
    /// <returns>hash code.</returns>
    public override int GetHashCode()
    {
      // Reference-based hash while Equals compares info, so instances that are equal can have
      // different hashes.
      return base.GetHashCode();
    }

    #region ICollectableDataObject Impl

    /// <summary>
    /// Gets the collection key for this collectable object
    /// </summary>
    public object CollectionKey
    {
      // Returns the key of the current info, so replacing Info changes the collection key.
      get { return this.info.Key; }
    }

    #endregion
    #region IObjectInfoOwner Impl

    /// <summary>
    /// Returns the associated NuggetInfo
    /// </summary>
    [XmlIgnore]
    public NuggetInfo MyNuggetInfo
    {
      get { return this.info; }
      set { this.info = value; }
    }
    #endregion
  }
}
