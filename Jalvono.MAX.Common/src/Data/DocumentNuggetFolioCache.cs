using System;
using System.Runtime.Serialization;
using System.Collections;
using Jalvono.MAX.Common.Data.LabelDefinitions;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// DocumentNuggetFolioCache Holds all the tagging metadata for a cell in a report in memory.
    /// </summary>
    [Serializable]
    public class DocumentNuggetFolioCache : IComparable, ICloneable, IComparable<DocumentNuggetFolioCache>
    {
        /// <summary>
        /// DataType that is stored in the Tagging object.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Indicates that the tagging object contains metadata.
            /// </summary>
            MetaData,
            /// <summary>
            /// Indicates that the tagging object contains a labeldefinition.
            /// </summary>
            Label,
            /// <summary>
            /// Indicates that the tagging object contains data values.
            /// </summary>
            Value
        }

        /// <summary>
        /// Guards merge and equality; the lock covers only this instance, not the one passed in.
        /// </summary>
        private object syncObject = new object();
        private DynamicLabelDefinition myDynamicLabelDefinition;
        private LabelSuppression myLabelSuppression;
        /// <summary>
        /// Each new cache gets a fresh id unless a constructor or the Id setter replaces it.
        /// </summary>
        private System.Guid id = Guid.NewGuid();
        private ArrayList myCategoryNuggetContainers;
        private int column = 0;
        private int row = 0;
        private bool isDesignDirty = false;
        private SuppressionAttributes suppressionAttributes;
        private string excelLinkId = string.Empty; // 3.4 NFC Excel Link Id.

        /// <summary>
        /// 3.4 NFC Excel Link Id from database.
        /// </summary>
        public string ExcelLinkId
        {
            get { return this.excelLinkId; }
            set { this.excelLinkId = value; }
        }

        /// <summary>
        /// Accessor for the myDynamicLabelDefinition member variable.
        /// </summary>
        public DynamicLabelDefinition MyDynamicLabelDefinition
        {
            get { return this.myDynamicLabelDefinition; }
            set { this.myDynamicLabelDefinition = value; }
        }

        /// <summary>
        /// Accessor for the myLabelSuppression member variable.
        /// </summary>
        public LabelSuppression MyLabelSuppression
        {
            get { return this.myLabelSuppression; }
            set { this.myLabelSuppression = value; }
        }

        /// <summary>
        /// Accessor for myCategoryNuggetContainers.
        /// </summary>
        public CategoryNuggetContainer[] MyCategoryNuggetContainers
        {
            // Returns a new array on every read, so changing the returned array never changes this
            // cache; null stays null.
            get { return myCategoryNuggetContainers!=null?this.myCategoryNuggetContainers.ToArray(typeof(CategoryNuggetContainer)) as CategoryNuggetContainer[]:null; }
            // Copies the given array into a new list, so later changes to the caller's array are
            // not seen here.
            set { if (value != null) this.myCategoryNuggetContainers = new ArrayList(value); else this.myCategoryNuggetContainers = null; }
        }

        /// <summary>
        /// Accessor for the column member variable.
        /// </summary>
        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        /// <summary>
        /// Update location based on CellAddress
        /// </summary>
        /// <param name="cellAddress">Cell Address to update location with</param>
        public void UpdateLocation(CellAddress cellAddress)
        {
            UpdateLocation(cellAddress.Row, cellAddress.Column);
        }

        /// <summary>
        /// Accessor for the row member variable.
        /// </summary>
        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        /// <summary>
        /// Accessor of the id member variable.
        /// </summary>
        public System.Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Accessor/Mutator of the isDesignDirty member variable.
        /// </summary>
        public bool IsDesignDirty
        {
            get { return this.isDesignDirty; }
            set { this.isDesignDirty = value; }
        }


        /// <summary>
        /// Accessor/Mutator for the SuppresionAttribute object
        /// </summary>
        public Jalvono.MAX.Common.Data.SuppressionAttributes MySuppressionAttributes
        {
            get { return this.suppressionAttributes; }
            set { this.suppressionAttributes = value; }
        }

        /// <summary>
        /// Determines whether this instance is query NFC.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is query NFC; otherwise, <c>false</c>.
        /// </returns>
        public bool IsQueryNFC()
        {
            if (this.HasQueryMetaData())
                return true;
            return false;
        }

        /// <summary>
        /// Returns true if this DocumentNuggetFolioCache has query information.
        /// </summary>
        /// <returns></returns>
        public bool HasQueryMetaData()
        {
            // Reads the field for the count but iterates the property, which builds a fresh array
            // copy each time.
            if (this.myCategoryNuggetContainers != null && this.myCategoryNuggetContainers.Count > 0)
            {
                foreach (CategoryNuggetContainer myCategoryNuggetContainer in this.MyCategoryNuggetContainers)
                {
                    // True as soon as one container holds data; containers that exist but are all
                    // empty count as no query metadata.
                    if (!myCategoryNuggetContainer.IsEmpty())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 3.4 feature added.
        /// Determines whether this instance has Excel Link Properties.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has Excel Link Properties; otherwise, <c>false</c>.
        /// </returns>
        public bool HasExcelLinkingProperties()
        {
            if (string.IsNullOrEmpty(this.ExcelLinkId))
                return false;
            return true;
        }

        /// <summary>
        /// Constructor with a location on a sheet; the cache keeps its own new id.
        /// </summary>
        public DocumentNuggetFolioCache(Int32 row, Int32 column, Guid sheetKey)
        {
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Cloning constructor.
        /// Performs a deep clone.
        /// </summary>
        public DocumentNuggetFolioCache(DocumentNuggetFolioCache src)
        {
            // Copies the id, so a clone compares equal in position and identity to its source.
            this.id = src.id;
            this.column = src.column;
            this.row = src.row;
            this.isDesignDirty = src.isDesignDirty;
            // DynamicLabelDefinition is not ICloneable, so the copy shares the source's definition.
            this.myDynamicLabelDefinition = src.myDynamicLabelDefinition;
            this.myLabelSuppression = Utilities.GetClone<LabelSuppression>(src.myLabelSuppression);
            this.suppressionAttributes = Utilities.GetClone<SuppressionAttributes>(src.suppressionAttributes);
            // Containers are cloned as a list rather than shared, so merging into the clone leaves
            // the source untouched.
            this.myCategoryNuggetContainers = Utilities.CloneArrayList(src.myCategoryNuggetContainers);
            this.excelLinkId = src.excelLinkId;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DocumentNuggetFolioCache() { }

        /// <summary>
        /// CompareTo for IComparable.
        /// An exception will be thrown if this implementation is called on a non-NuggetFolio object.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>Returns an integer that is used to determine the sort order.</returns>
        public int CompareTo(object obj)
        {
            // Rejects other types with an exception instead of returning a sort order, as
            // IComparable allows.
            if (!(obj is DocumentNuggetFolioCache))
                throw new System.ApplicationException("NuggetFolio CompareTo : not a  NuggetFolio");
            
            DocumentNuggetFolioCache other = (DocumentNuggetFolioCache) obj;
            return CompareTo(other);
        }

        /// <summary>
        /// CompareTo for IComparable.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>Returns an integer that is used to determine the sort order.</returns>
        public int CompareTo(DocumentNuggetFolioCache other)
        {
            // A null other sorts after this instance.
            if ((object)other == null)
                return -1;
            
            // Orders by row first and column second; cell (2,9) sorts before (3,0).
            int comparison = this.Row.CompareTo(other.Row);
            
            if (comparison != 0)
                return comparison;
            
            return this.Column.CompareTo(other.Column);
        }

        /// <summary>
        /// Returns true if this DocumentNuggetFolioCache is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Excel Link data
            if (this.HasExcelLinkingProperties())
                return false;

            // Empty containers do not count; only one with data makes the cache non-empty.
            if (this.myCategoryNuggetContainers != null && this.myCategoryNuggetContainers.Count > 0)
            {
                foreach (CategoryNuggetContainer myCategoryNuggetContainer in this.MyCategoryNuggetContainers)
                {
                    if (!myCategoryNuggetContainer.IsEmpty())
                        return false;
                }
            }

            // Any suppression object, even one with default values, makes the cache non-empty.
            if (this.MySuppressionAttributes != null)
                return false;

            if (this.myLabelSuppression != null)
                return false;

            return true;
        }

        /// <summary>
        /// Merges the specified nfc into the current instance
        /// </summary>
        /// <param name="mergeNFC">The nfc to merge in</param>
        /// <returns>Returns true if the result of the merge does not affect the document.  Returns false if the document would be affected.</returns>
        public bool MergeNFC(DocumentNuggetFolioCache mergeNFC)
        {
            // Compares by reference through the null cast's path: the overloaded == returns true
            // only when both sides are null.
            if (mergeNFC == (DocumentNuggetFolioCache)null)
                return false;
            // A snapshot taken before merging so the result can tell whether the markup changed.
            DocumentNuggetFolioCache originalDocumentNuggetFolioCache = this.Clone() as DocumentNuggetFolioCache;

            lock (this.syncObject)
            {
                // Label suppression is always replaced by the incoming one, even when that is
                // null.
                myLabelSuppression = mergeNFC.myLabelSuppression;
                
                // Merging NFC's
                if (mergeNFC.MyCategoryNuggetContainers != null)
                {
                    // Incoming containers are offered one at a time; empty ones are skipped.
                    foreach (CategoryNuggetContainer cnc in mergeNFC.MyCategoryNuggetContainers)
                    {
                        // Do not add the NuggetData if it is empty.
                        if (!cnc.NuggetData.IsEmpty)
                        {
                            this.AddNuggetData(cnc.NuggetData);
                        }
                    }
                } 
                else
                {
                    // The dynamic label definition is taken from the incoming cache only when it
                    // brings no containers.
                    this.myDynamicLabelDefinition = mergeNFC.myDynamicLabelDefinition;
                }

                // Merging SuppressionAttributes
                if (suppressionAttributes == null)
                {
                    // With no local attributes the incoming object is adopted by reference rather
                    // than copied.
                    suppressionAttributes = mergeNFC.suppressionAttributes;
                }
                else if (mergeNFC.suppressionAttributes != null)
                {
                    // When both sides have attributes they are combined in place on this cache's
                    // object.
                    suppressionAttributes.Merge(mergeNFC.suppressionAttributes);
                }

                // 3.4 NFC Excel Link Id rule.
                if (mergeNFC.excelLinkId != null && mergeNFC.excelLinkId != string.Empty)
                {
                    // An empty or null incoming link id never clears an existing one.
                    this.excelLinkId = mergeNFC.excelLinkId;
                }

                // Runs after all merging so attributes made default by the merge are dropped.
                CleanUpMySuppressionAttributes();
                
                // A missing dynamic label definition marks the design as needing a refresh.
                if (this.myDynamicLabelDefinition == null)
                    this.IsDesignDirty = true;
                // True when the merge left the markup unchanged, meaning the document is not
                // affected.
                return originalDocumentNuggetFolioCache.HasEquivalentMarkup(this);
            }
        }

        /// <summary>
        /// Updates the location of the DocumentNuggetFolioCache
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        public void UpdateLocation(Int32 rowIndex, Int32 columnIndex)
        {
            Row = rowIndex;
            Column = columnIndex;
        }

        /// <summary>
        /// Updates the location on a sheet; the cache keeps its id.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        /// <param name="sheetKey"></param>
        public void UpdateLocation(Int32 rowIndex, Int32 columnIndex, Guid sheetKey)
        {
            UpdateLocation(rowIndex, columnIndex);
        }

        /// <summary>
        /// Add NuggetData properties from another container to this one
        /// </summary>
        /// <param name="nuggetData"></param>
        public void AddNuggetData(NuggetData nuggetData)
        {
            CategoryNuggetContainer cnc;
            this.AddNuggetData(nuggetData, out cnc);
        }

        private void AddNuggetData(NuggetData nuggetData, out CategoryNuggetContainer cnc)
        {
            // Without a container, a new one wraps the data and is stored into this cache's list.
            if (this.myCategoryNuggetContainers == null || this.myCategoryNuggetContainers.Count == 0)
            {
                cnc = new CategoryNuggetContainer(nuggetData);
                this.myCategoryNuggetContainers = new ArrayList { cnc };
                return;
            }

            // Otherwise the data goes into the first container; empty data there is replaced instead of being combined.
            cnc = (CategoryNuggetContainer)this.myCategoryNuggetContainers[0];
            if (cnc.IsEmpty())
            {
                // Replace whatever was there, as the nugget itself is blank, hence no point in merge.
                cnc.NuggetData = nuggetData;
            }
            else
            {
                // Add as currently there is some information in there.
                cnc.NuggetData.AddNuggetData(nuggetData);
            }
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }

        private void CleanUpMySuppressionAttributes()
        {
            // Attributes are kept whenever containers exist, since they may still apply to that
            // data.
            if (this.MyCategoryNuggetContainers != null && this.MyCategoryNuggetContainers.Length > 0) return;
            if (this.MySuppressionAttributes == null) return;
            // A manual override is kept even if its values equal the defaults.
            if (this.MySuppressionAttributes.ManualOverride) return;
            SuppressionAttributes suppressionAttributes = new SuppressionAttributes();
            // Attributes equal to a freshly constructed default carry no information, so they are
            // dropped.
            if (this.suppressionAttributes.Equals(suppressionAttributes))
            {
                this.suppressionAttributes = null;
            }
        }

        /// <summary>
        /// Clone DocumentNuggetFolioCache using the copy constructor
        /// </summary>
        /// <returns>Cloned NuggetFolio</returns>
        public object Clone() { return new DocumentNuggetFolioCache(this); }

        /// <summary>
        /// Hash Code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Reference-based, while Equals compares content; two equal caches can give different
            // hash codes, so do not use them as keys in hashed collections.
            return base.GetHashCode();
        }

        /// <summary>
        /// More complex and detailed check to compare two DocumentNuggetFolioCaches.
        /// It compares more than just the row and column positions.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>Returns true if the specified object is considered to be the same DocumentNuggetFolioCache.</returns>
        public override bool Equals(object obj)
        {
            // Compares markup, position, id and the dirty flag; == by contrast compares only row
            // and column.
            lock (this.syncObject)
            {
                DocumentNuggetFolioCache docFolioCache = obj as DocumentNuggetFolioCache;
                // The overloaded == returns false for a non-null left side with a null right side,
                // so a null obj ends here.
                if (docFolioCache == (DocumentNuggetFolioCache)null)
                    return false;
                if (!this.HasEquivalentMarkup(docFolioCache))
                    return false;
                if (!Utilities.CheckEquals(column, docFolioCache.column))
                    return false;
                if (!Utilities.CheckEquals(row, docFolioCache.row))
                    return false;
                if (!Utilities.CheckEquals(id, docFolioCache.id))
                    return false;
                if (!Utilities.CheckEquals(isDesignDirty, docFolioCache.isDesignDirty))
                    return false;
                return true;
            }
        }

        private bool HasEquivalentMarkup(DocumentNuggetFolioCache other)
        {       
            // Markup means containers, dynamic label definition, suppression attributes and label
            // suppression, not position or id.
            if (!Utilities.CheckEquals(myCategoryNuggetContainers, other.myCategoryNuggetContainers)) 
                return false;
            if (!Utilities.CheckEquals(myDynamicLabelDefinition, other.myDynamicLabelDefinition))
                return false;
            if (!Utilities.CheckEquals(suppressionAttributes, other.suppressionAttributes))
                return false;
            if (!Utilities.CheckEquals(myLabelSuppression, other.myLabelSuppression))
                return false;
            return true;
        }

        /// <summary>
        /// Compares whether two instances of a DocumentNuggetFolioCache are the same.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator ==(DocumentNuggetFolioCache x, DocumentNuggetFolioCache y)
        {
            // Two nulls are equal; a null left side is unequal to any instance.
            if ((object)x == null && (object)y == null)
                return true;
            if ((object)x == null)
                return false;
            // Uses CompareTo, so two caches at the same row and column are == even with different
            // content or ids.
            return (x.CompareTo(y) == 0);
        }

        /// <summary>
        /// Compares whether two instances of DocumentNuggetFolioCache are not the same.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator !=(DocumentNuggetFolioCache x, DocumentNuggetFolioCache y)
        {
            if ((object)x == null && (object)y == null)
                return false;
            if ((object)x == null)
                return true;
            return (x.CompareTo(y) != 0);
        }

        /// <summary>
        /// Compares whether an instance of a DocumentNuggetFolioCache is less than another instance.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator <(DocumentNuggetFolioCache x, DocumentNuggetFolioCache y)
        {
            if ((object)x == null || (object)y == null)
                return false;
            // Follows CompareTo ordering: row first, then column.
            return (x.CompareTo(y) < 0);
        }

        /// <summary>
        /// Compares whether an instance of a DocumentNuggetFolioCache is greater than another instance.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator >(DocumentNuggetFolioCache x, DocumentNuggetFolioCache y)
        {
            if ((object)x == null || (object)y == null)
                return false;
            // Follows CompareTo ordering, the reverse of <.
            return (x.CompareTo(y) > 0);
        }
    }
}
