/*
 * Wraps one NuggetFolioCache for a range of cells and exposes its dirty flag, data type and
 * location through it. Cell addresses come from the cache's Location through LocationHelper. A
 * missing location gives false or CellAddress.Empty. AddNuggetFolioCache either adopts an incoming
 * cache or replaces or merges it into the existing one. ChangeDirtyFlag decides whether an
 * incoming cache's suppression attributes differ from the current ones. Cloning copies the cache,
 * and equality compares caches through Utilities.CheckEquals.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Common.Data;
using System;
using System.Xml.Serialization;



namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// To add multiple mappings and design sheet information to a range of cells.
    /// </summary>
    [Serializable]
    [XmlRoot("SSCD")]
    public class SpreadsheetCellData : ICloneable
    {
        #region IsDesignDirty
        /// <summary>
        /// Both accessors go straight to the cache, so a cache must be set first. The flag is
        /// excluded from XML, while the cache itself is serialized as MyNFC.
        /// </summary>
        [XmlIgnore]
        public bool IsDesignDirty
        {
            get
            {
                return this.MyNuggetFolioCache.IsDesignDirty;
            }

            set
            {
                this.MyNuggetFolioCache.IsDesignDirty = value;
            }
        } 
        #endregion

        /// <summary>
        /// the data type from current cell
        /// </summary>
        [XmlIgnore]
        public NuggetFolioCache.DataType DataType => MyNuggetFolioCache.MyDataType;

        /// <summary>
        /// the nugget folio cache for the current cell
        /// </summary>
        [XmlElement("MyNFC")]
        public NuggetFolioCache MyNuggetFolioCache
        {
            get;
            set;
        }

        public SpreadsheetCellData()
        {
        }

        public SpreadsheetCellData(NuggetFolioCache nfc)
        {
            MyNuggetFolioCache = nfc;
        }

        /// <summary>
        /// Clones the other cell's cache instead of sharing it. The other cell must have a cache,
        /// because Clone is called on it directly.
        /// </summary>
        public SpreadsheetCellData(SpreadsheetCellData other)
            : this(other.MyNuggetFolioCache.Clone() as NuggetFolioCache)
        {
        }

        /// <summary>
        /// get the cell address from the spreadsheet cell data
        /// </summary>
        /// <param name="ca"></param>
        /// <returns></returns>
        public bool TryGetCellAddress(ref CellAddress ca)
        {
            // ca is left unchanged when there is no location. This includes a null cache, because
            // Location reads it with a null-conditional.
            if (this.Location == null)
            {
                return false;
            }

            ca = LocationHelper.GetCellAddress(this.Location);

            return true;
        }

        /// <summary>
        /// Same lookup as TryGetCellAddress, but a missing location is signalled by
        /// CellAddress.Empty instead of a false result.
        /// </summary>
        public CellAddress GetCellAddressStruct()
        {
            if (this.Location == null)
            {
                return CellAddress.Empty;
            }

            return LocationHelper.GetCellAddress(this.Location);
        }

        /// <summary>
        /// the location in the spreadsheetcelldata
        /// </summary>
        [XmlIgnore]
        public Location Location => MyNuggetFolioCache?.Location;

        /// <summary>
        /// store many NuggetFolio Cache to current spreadsheet cell data.
        /// </summary>
        /// <param name="nfc"></param>
        /// <param name="replaceContent"></param>
        public void AddNuggetFolioCache(NuggetFolioCache nfc, bool replaceContent)
        {
            // A cell without a cache adopts the incoming one, whatever replaceContent is.
            if (this.MyNuggetFolioCache == null)
            {
                this.MyNuggetFolioCache = nfc;

                return;
            }

            // merge attribute from copy/paste 
            if (replaceContent)
            {
                // replaceContent true selects ReplaceNFC and false selects MergeNFC. Both are
                // applied to the cache already held.
                this.MyNuggetFolioCache.ReplaceNFC(nfc);
            }
            else
            {
                this.MyNuggetFolioCache.MergeNFC(nfc);
            }
        }

        /// <summary>
        /// Returns true whenever a difference in suppression attributes cannot be ruled out. A
        /// missing incoming cache or attribute set counts as a difference.
        /// </summary>
        public bool ChangeDirtyFlag(NuggetFolioCache mergingNFC)
        {
            if (mergingNFC == null || mergingNFC.MySuppressionAttributes == null)
            {
                return true;
            }
            else
            {
                if (this.MyNuggetFolioCache == null || this.MyNuggetFolioCache.MySuppressionAttributes == null)
                {
                    // With nothing to compare against, only this exact combination gives false:
                    // four attributes Undefined, ManualOverride false and RowsOverrideCols true.
                    // For example, SuppressIfZero set to any other value gives true.
                    if (mergingNFC.MySuppressionAttributes.UseMappedAccountInfo == AttributeValueType.Undefined
                        && mergingNFC.MySuppressionAttributes.SuppressIfZero == AttributeValueType.Undefined
                        && mergingNFC.MySuppressionAttributes.SuppressIfNull == AttributeValueType.Undefined
                        && mergingNFC.MySuppressionAttributes.SuppressRounding == AttributeValueType.Undefined
                        && mergingNFC.MySuppressionAttributes.ManualOverride == false
                        && mergingNFC.MySuppressionAttributes.RowsOverrideCols == true)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // All six attributes must equal the current ones to give false. A single
                    // difference, such as SuppressIfNull alone, gives true.
                    if (mergingNFC.MySuppressionAttributes.SuppressIfNull == this.MyNuggetFolioCache.MySuppressionAttributes.SuppressIfNull
                        && mergingNFC.MySuppressionAttributes.SuppressIfZero == this.MyNuggetFolioCache.MySuppressionAttributes.SuppressIfZero
                        && mergingNFC.MySuppressionAttributes.UseMappedAccountInfo == this.MyNuggetFolioCache.MySuppressionAttributes.UseMappedAccountInfo
                        && mergingNFC.MySuppressionAttributes.SuppressRounding == this.MyNuggetFolioCache.MySuppressionAttributes.SuppressRounding
                        && mergingNFC.MySuppressionAttributes.ManualOverride == this.MyNuggetFolioCache.MySuppressionAttributes.ManualOverride
                        && mergingNFC.MySuppressionAttributes.RowsOverrideCols == this.MyNuggetFolioCache.MySuppressionAttributes.RowsOverrideCols)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        #region implement ICloneable interface
        public object Clone()
        {
            return new SpreadsheetCellData(this);
        }

        #endregion

        /// <summary>
        /// Compares the nugget folio cache
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Null or any other type gives false. Two cells are equal when their caches compare
            // equal.
            var other = obj as SpreadsheetCellData;

            if (other == null)
            {
                return false;
            }

            if (!Utilities.CheckEquals(this.MyNuggetFolioCache, other.MyNuggetFolioCache))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Equality rests on Utilities.CheckEquals over a settable cache, so every instance shares one hash code.
            return 0;
        }
    }
}
