using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Represents user selections and report state needed for applying report elements.
    /// </summary>
    public sealed class ApplyActionInput
    {
        /// <summary>
        /// Gets or sets a value indicating whether this is a sub action applying elements to a report group.
        /// </summary>
        public bool IsReportGroupApplySubAction { get; set; }

        /// <summary>
        /// Gets or sets the total count of elements to apply.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Gets or sets the number of items that are not selectable.
        /// </summary>
        public int NonSelectableItemCount { get; set; }

        /// <summary>
        /// Gets or sets the list of elements to apply.
        /// </summary>
        public IList<EntityIdentityInfo> EntityIdentityInfoList { get; private set; } = new List<EntityIdentityInfo>();

        /// <summary>
        /// Gets the list of locations for applying the elements.
        /// </summary>
        public List<ILocationInfo> Locations { get; } = new List<ILocationInfo>();

        /// <summary>
        /// Gets a value indicating whether the input has previously created locations.
        /// </summary>
        public bool HasCreatedLocations
        {
            get
            {
                var createdLocations = CreatedLocations;

                // CreatedLocations may be null until set, so a null and an empty sequence both
                // count as having no created locations.
                return createdLocations != null && createdLocations.Any();
            }
        }

        /// <summary>
        /// Gets or sets the collection of previously created locations.
        /// </summary>
        public IEnumerable<Location> CreatedLocations { get; set; }


        /// <summary>
        /// Gets or set a value indicating the number of applyable entity identities that allow multiple per coordinate.
        /// </summary>
        public int AllowMultiplePerCoordinateCount { get; set; }

        /// <summary>
        /// Gets or set a value indicating the number of applyable entity identities that do not allow multiple per coordinate.
        /// </summary>
        public int PreventMultiplePerCoordinateCount { get; set; }

        /// <summary>
        /// Gets or sets the total number of locations.
        /// </summary>
        public int TotalLocationCount { get; set; }

        /// <summary>
        /// Gets or sets the selected data instance.
        /// </summary>
        public DataInstance Instance { get; set; }

        /// <summary>
        /// Gets or sets the current report date.
        /// </summary>
        public DateTime ReportDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is a selected time element.
        /// </summary>
        public bool IsTimeElement { get; set; }

        /// <summary>
        /// Gets or sets the number of applyable entity identities that are already added to a group.
        /// </summary>
        public int GroupElementCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection spans more than one non-entity parent.
        /// </summary>
        public bool MultipleParents { get; set; }

        /// <summary>
        /// Gets the parent node of the <see cref="FirstSelectedNode"/>.
        /// </summary>
        public ReportElementNode FirstParent => this.FirstSelectedNode?.Parent;

        /// <summary>
        /// Gets or sets the first element in the selection to start the grouping at.
        /// </summary>
        public EntityIdentity FirstSelectedIdentity { get; set; }

        /// <summary>
        /// Gets or sets the node corresponding to <see cref="FirstSelectedIdentity" />.
        /// </summary>
        public ReportElementNode FirstSelectedNode { get; set; }

        /// <summary>
        /// Aligns the selected report elements and the selected locations.
        /// </summary>
        /// <param name="bookName">The name of the workbook.</param>
        /// <remarks>
        /// If there are fewer report elements than locations, the elements are automatically repeated to match the locations.
        /// If there are more report elements than locations, a location is added for each remaining report element.
        /// </remarks>
        public void AlignElementsAndLocations(string bookName)
        {
            // A book name is needed only when locations are added, but it is checked first so a
            // bad call fails even when no adjustment would happen.
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }
            // With zero or one location there is nothing to line up, and the single location takes
            // every element as is.
            if (this.TotalLocationCount <= 1)
            {
                return;
            }
            if (this.TotalCount == 0)
            {
                return;
            }

            // Sorting comes first so that the last location in the list is the furthest cell,
            // which AdjustLocations extends from.
            this.SortLocation();
            // Repeating must run before adjusting: once one element is repeated, TotalCount equals
            // TotalLocationCount and AdjustLocations neither trims nor adds.
            this.RepeatEntitiesToMatchLocations();
            this.AdjustLocations(bookName);
        }

        /// <summary>
        /// Sets the created locations for applying report elements.
        /// </summary>
        /// <param name="createdLocations">The created locations.</param>
        public void SetCreatedLocations(IEnumerable<Location> createdLocations)
        {
            // Setting created locations always marks this input as a report group sub action.
            this.IsReportGroupApplySubAction = true;
            this.CreatedLocations = createdLocations;
            // The sequence is enumerated twice here, for the count and for the copy, so it should
            // yield the same items both times.
            this.TotalLocationCount = createdLocations.Count();
            this.Locations.Clear();
            this.Locations.AddRange(createdLocations.Select(cl => cl.LocationInfo));
        }

        private void SortLocation()
        {
            this.Locations.Sort((li, li2) => { return LocationHelper.GetCellAddress(li).CompareTo(LocationHelper.GetCellAddress(li2)); });
        }

        private void RepeatEntitiesToMatchLocations()
        {
            // Only a single element is repeated; two elements on five locations are left for
            // AdjustLocations.
            if (this.TotalCount == 1 && this.TotalLocationCount > 1)
            {
                // Every entry is the same instance, so changing one entry's flags changes all of
                // them.
                var newList = Enumerable.Repeat(this.EntityIdentityInfoList.First(), this.TotalLocationCount).ToList();
                this.TotalCount = this.TotalLocationCount;
                this.EntityIdentityInfoList = newList;
            }
        }

        private void AdjustLocations(string bookName)
        {
            var firstLocation = this.Locations.First();
            var firstLocationAddress = LocationHelper.GetCellAddress(firstLocation);

            //If the first selected location isn't a row or column starting location then no need to adjust
            //the locations.
            if (firstLocationAddress.Column != 0 && firstLocationAddress.Row != 0)
            {
                return;
            }

            // For example, 3 elements and 5 row locations give -2, so the last 2 locations are
            // dropped; 5 elements and 3 locations give 2, so 2 locations are added.
            var difference = this.TotalCount - this.TotalLocationCount;
            if (difference < 0)
            {
                var extraCount = Math.Abs(difference);
                // With 5 locations and 2 extra, removal starts at index 3 and keeps indexes 0 to
                // 2.
                var firstIndexToRemove = this.TotalLocationCount - extraCount;
                this.Locations.RemoveRange(firstIndexToRemove, extraCount);
                this.TotalLocationCount -= extraCount;
                return;
            }

            // The last sorted location is the base; new rows or columns follow it one step at a
            // time.
            var lastLocationInfo = this.Locations[this.TotalLocationCount - 1];
            var lastLocationAddress = LocationHelper.GetCellAddress(lastLocationInfo);
            var sheetInfo = LocationHelper.GetSheetInfo(lastLocationInfo);
            for (int i = 1; i <= difference; i++)
            {
                ILocationInfo newLocationIngo = null;
                // Row 0 is checked first, so a location at row 0 and column 0 grows across
                // columns.
                if (firstLocationAddress.Row == 0)
                {
                    //Location is a row
                    newLocationIngo = LocationHelper.GetLocationInfo(bookName, sheetInfo, new CellAddress(0, lastLocationAddress.Column + i));
                }
                else if (firstLocationAddress.Column == 0)
                {
                    //Location is a column
                    newLocationIngo = LocationHelper.GetLocationInfo(bookName, sheetInfo, new CellAddress(lastLocationAddress.Row + i, 0));
                }

                // Locations are counted only when one was built, which keeps TotalLocationCount
                // equal to the list size.
                if (newLocationIngo != null)
                {
                    this.Locations.Add(newLocationIngo);
                    this.TotalLocationCount++;
                }
            }
        }
    }
}
