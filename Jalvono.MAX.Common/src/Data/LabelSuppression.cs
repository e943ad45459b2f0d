using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Represents Label suppression in Calculation Gallery, a row can be suppressed
    /// if (1) it's not marked as a title row, (2) all the values in the row's cells are empty,
    /// and (3) the Label Suppression dependency check is ON.
    /// Label suppression can depend on other rows, and if a dependency is found, the row is not
    /// deleted, otherwise it's deleted once the white strip is applied.
    /// </summary>
    [Serializable]
    public class LabelSuppression : IComparable, ICloneable, IXmlSerializable
    {
        private const string DependentRowsElementName = "DependentRows";
        private const string DependentRowIndexesElementName = "DependentRangeIndexes";
        private const string IntElementName = "int";

        /// <summary>
        /// The member variable for the XmlElementName.
        /// </summary>
        public const string XmlElementName = "MyLabelSuppression";
        private List<Location> dependentRows = new List<Location>();

        /// <summary>
        ///Gets an enumeration of the <see cref="Location"/>s on which this row is dependent.
        ///If this row has dependent rows, it will not be deleted when their white stripes are applied.
        /// </summary>
        public IEnumerable<Location> DependentRows { get { return dependentRows; } }
        /// <summary>
        /// Gets an enumeration of the indices associated with <see cref="DependentRows"/>. 
        /// </summary>
        public IEnumerable<int> DependentRangeIndexes { get { return dependentRows.Select(l => LocationHelper.GetCellAddress(l).Row); } }
        
        /// <summary>
        /// Gets whether or not this row is dependent on other rows.
        /// </summary>
        public bool HasDependentRows { get { return dependentRows.Count > 0; } }

        internal LabelSuppression()
        {
        }
        
        /// <summary>
        /// Creates a new instance of the LabelSuppression class.
        /// </summary>
        /// <param name="rowIndexes">A collection of CalcGallery formula row indexes that this row is dependent on.</param>
        /// <param name="sheetKey">The sheet containing the red strip.</param>
        /// <param name="bookName">The name of the spreadsheet book containing the red strip.</param>
        public LabelSuppression(IEnumerable<int> rowIndexes, Guid sheetKey, string bookName)
            : this()
        {
            // bookName is checked before rowIndexes, so when both are invalid the error names
            // bookName.
            if (String.IsNullOrEmpty(bookName))
                throw new ArgumentException("Value can't be null or empty.", "bookName");
        
            // A null or empty index list is rejected, so a key built by this constructor always
            // has at least one dependent row.
            if (rowIndexes.IsNullOrEmpty())
                throw new ArgumentException("Value can't be null or empty.", "rowIndexes");

            // Each index becomes a whole-row address in column 0 of the given sheet. The locations
            // are sorted before storage because ContainsDependentRow uses a binary search, which
            // needs dependentRows in Location's default order.
            this.SetDependentRows(
                LocationManager.Instance.GetLocations(
                    rowIndexes.Select(row => LocationHelper.GetLocationInfo(null, sheetKey, new CellAddress(row, 0))),
                    true // Because we know that this constructor is providing these values.
                ).OrderBy(l => l));
        }

        /// <summary>
        /// Determines if this instance is dependent on the give row.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns><c>true</c> if this instance is dependent on the give <paramref name="location"/>; otherwise, <c>false</c>.</returns>
        public bool ContainsDependentRow(Location location)
        {
            if (location == null)
                throw new ArgumentNullException("location");

            // BinarySearch returns a non-negative index only when the list is sorted by Location's
            // comparer and an equal Location is found.
            return this.dependentRows.BinarySearch(location) >= 0;
        }

        #region private methods
        /// <summary>
        /// Creates a deep clone of the <see cref="LabelSuppression"/> instance.
        /// </summary>
        /// <param name="other">The instance to clone.</param>
        private LabelSuppression(LabelSuppression other)
        {
            // Every location is deep-cloned, so the clone shares no Location objects with the
            // source.
            List<Location> locations = new List<Location>();
            foreach (Location location in other.dependentRows)
            {
                locations.Add(location.DeepClone());
            }

            this.SetDependentRows(locations);
        }

        #endregion private methods

        #region public methods

        /// <summary>
        /// Clones the current <see cref="LabelSuppression"/> instance.
        /// </summary>
        /// <returns>A deep clone of the current <see cref="LabelSuppression"/> instance.</returns>
        public object Clone()
        {
            return new LabelSuppression(this);
        }
        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance 
        /// precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. </returns>
        public int CompareTo(object obj)
        {
            LabelSuppression other = obj as LabelSuppression;

            if (other == null)
            {
                return 1; // An instance always sorts after null.
            }

            // Row count decides first, so a key with 2 dependent rows sorts before one with 3,
            // whatever the rows are. Only equal counts go on to compare element by element.
            int result = this.dependentRows.Count.CompareTo(other.dependentRows.Count);
            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < this.dependentRows.Count; i++)
            {
                result = this.dependentRows[i].CompareTo(other.dependentRows[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            // Reaching this point means equal counts and equal elements, including two empty
            // lists, so the result is 0.
            return result;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            return DependentRangeIndexes.CombineHashCodes();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(Object obj)
        {
            // Can't be equal to a null object.
            LabelSuppression other = obj as LabelSuppression;
            if (other == null)
            {
                return false;
            }
            else
            {
                // Equality compares only the row indices of the dependent locations. Sheets and
                // columns are ignored, so rows on different sheets with the same numbers are
                // equal.
                if (!Utilities.CheckEquals(DependentRangeIndexes, other.DependentRangeIndexes))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion public methods

        #region IXmlSerializable Members

        // The System.Xml.Serialization.IXmlSerializable interface requires GetSchema() to return null. 
        // Please see the MSDN documentation at:
        // http://msdn.microsoft.com/en-us/library/aa340338(VS.71).aspx

        /// <summary>
        /// IXmlSerializable precept to GetSchema.
        /// </summary>
        /// <returns>Empty XmlSchema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates a <see cref="LabelSuppression"/> object from its serialized XML representation.
        /// </summary>
        /// <param name="reader">The XmlReader stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Move to the current element before checking IsEmptyElement.
            reader.MoveToElement();

            // If the element is empty.
            if (reader.IsEmptyElement)
            {
                // Skip the element.
                reader.Skip();
                // There's nothing more to read.
                return;
            }

            // Read the start element tag.
            reader.ReadStartElement();
            // Skips whitespace and comments so the loop starts on the first child node or on the
            // end tag.
            reader.MoveToContent();
            // Stops at the wrapper's end tag, or at end of input when the XML is truncated.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case DependentRowsElementName:
                            // Each read replaces the whole list. If the element appears more than
                            // once, the last occurrence wins.
                            this.SetDependentRows(reader.GetCollection("Location", r => ReadLocation(r)).ToArray());
                            break;

                        // Read and convert list of indexes necessary to support older files.
                        case DependentRowIndexesElementName:
                            // The legacy format stores bare row numbers as "int" elements.
                            var rawIndexes = reader.GetCollection(IntElementName, xmlReader => System.Xml.XmlConvert.ToInt32(xmlReader.ReadElementString()));
                            // Legacy rows become column-0 locations with SheetInfo.Empty and no
                            // book name, because that format stores no sheet.
                            this.SetDependentRows(rawIndexes.Select(i => LocationManager.Instance.CreateLocation(
                                LocationHelper.GetCellLocationInfo(null, SheetInfo.Empty, new CellAddress(i, 0)))).ToArray());
                            break;

                        default:
                            // Unknown elements are skipped, so newer fields do not break reading.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }
                // Moves past whitespace after each child so the loop condition sees the next
                // element or the end tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader positioned after this object as
            // the caller expects.
            reader.ReadEndElement();
        }

        private static Location ReadLocation(XmlReader reader)
        {
            var serializer = new LocationSerializer();
            serializer.ReadXml(reader);

            return serializer.ToLocation();
        }


        /// <summary>
        /// Writes the XML representation of the current <see cref="LabelSuppression"/> object.
        /// </summary>
        /// <param name="writer">The XmlWriter stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Only the DependentRows form is written, so data read from the legacy index format is
            // saved back in the location format.
            writer.WriteEnumerable(this.DependentRows, DependentRowsElementName, (XmlWriter xmlWriter, Location location) =>
            {
                ((LocationSerializer)location).WriteXml(xmlWriter);
            });
        }
        #endregion IXmlSerializable members

        #region update methods
        /// <summary>
        /// Updates the <see cref="DependentRows"/> locations.
        /// </summary>
        /// <param name="bookName">The name of the spreadsheet the containsthe region.</param>
        /// <param name="sheetKey">The sheet containing this region.</param>
        public void UpdateDependentRowLocations(string bookName, Guid sheetKey)
        {
            // bookName is required, but sheetKey is not checked, so Guid.Empty is passed through
            // unchanged.
            if (String.IsNullOrEmpty(bookName))
                throw new ArgumentException("Value can't be null or empty.", "bookName");

            var locationManager = LocationManager.Instance;
            // One cache is shared by every lookup in this call and cleared at the end.
            var cache = locationManager.CreateCache();

            var locationsToRemove = new List<Location>();
            var updatedLocations = new List<Location>();

            bool hasChanges = false;
            foreach (Location location in dependentRows)
            {
                CellAddress rawCellAddress = LocationHelper.GetCellAddress(location);
                
                // Get updated location from the location manager.
                Location updatedLocation = locationManager.GetLocation(
                    LocationHelper.GetLocationInfo(bookName, sheetKey, location.LocationInfo),
                    cache);

                // Get the cell address from the updated location, if it exists.
                CellAddress updatedCellAddress = LocationHelper.GetCellAddress(updatedLocation);

                // If raw cell address is not empty and the updated cell address is empty, then the value is being removed,
                // so it needs to be removed from the list of dependent rows as well.
                if (rawCellAddress != CellAddress.Empty && updatedCellAddress == CellAddress.Empty)
                {
                    locationsToRemove.Add(location);
                    hasChanges = true;
                }

                // If the updated cell address is not empty, then the location was updated so it needs to be updated in
                // the local list as well.
                else if (updatedCellAddress != CellAddress.Empty)
                {
                    updatedLocations.Add(updatedLocation);
                    hasChanges = true;
                }

                // The location didn't need to be updated, so just add it.
                else
                {
                    // Neither address is present, so the original location is kept as it is.
                    updatedLocations.Add(location);
                }
            }

            // The list is rebuilt only when something changed. Removed rows are left out because
            // they were never added to updatedLocations.
            if (hasChanges)
                this.SetDependentRows(updatedLocations);

            // The manager drops the removed locations only after the local list no longer refers
            // to them.
            if (locationsToRemove.Any())
                locationManager.RemoveLocations(locationsToRemove);

            cache.Clear();
        }

        /// <summary>
        /// Updates the <see cref="DependentRows"/> locations.
        /// </summary>
        /// <param name="locations">The locations that are dependent on this instance.</param>
        public void UpdateDependentRowLocations(IEnumerable<Location> locations)
        {
            // A null or empty list is rejected, so this overload can never clear the dependencies.
            if (locations.IsNullOrEmpty())
                throw new ArgumentException("Value can't be null or empty.", "locations");

            this.SetDependentRows(locations);
        }

        private void SetDependentRows(IEnumerable<Location> locations)
        {
            // Clearing happens before adding. Passing DependentRows itself, or a lazy query over
            // it, therefore leaves the list empty.
            this.dependentRows.Clear();
            this.dependentRows.AddRange(locations);
            this.dependentRows.Sort();
        }
        #endregion update methods
    }
}
