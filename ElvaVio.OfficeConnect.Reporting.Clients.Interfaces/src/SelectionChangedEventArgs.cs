/*
 * Event data for a selection change: a required new selection, an optional previous selection and
 * an update flag.
 */
using ElvaVio.OfficeConnect.Spreadsheet;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public IEnumerable<LocationInfo> PreviousSelection { get; }
        public IEnumerable<LocationInfo> NewSelection { get; }
        public bool IsUpdate { get; }

        /// <summary>
        /// This form leaves PreviousSelection null.
        /// </summary>
        public SelectionChangedEventArgs(IEnumerable<LocationInfo> newSelection, bool isUpdate)
        {
            NewSelection = newSelection ?? throw new ArgumentNullException(nameof(newSelection));
            IsUpdate = isUpdate;
        }

        /// <summary>
        /// Only newSelection is checked for null; previousSelection is stored even when it is null.
        /// </summary>
        public SelectionChangedEventArgs(IEnumerable<LocationInfo> newSelection, IEnumerable<LocationInfo> previousSelection, bool isUpdate)
            : this(newSelection, isUpdate)
        {
            PreviousSelection = previousSelection;
        }
    }
}
