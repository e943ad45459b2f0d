using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides event data when data instance is changing.
    /// </summary>
    public sealed class DataInstanceChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the old data instance.
        /// </summary>
        public DataInstance OldDataInstance { get; }

        /// <summary>
        /// Gets the new data instance.
        /// </summary>
        public DataInstance NewDataInstance { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the data instance change should be canceled.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInstanceChangingEventArgs"/> class.
        /// </summary>
        /// <param name="oldDataInstance">The old data instance.</param>
        /// <param name="newDataInstance">The new data instance.</param>
        public DataInstanceChangingEventArgs(
            DataInstance oldDataInstance, DataInstance newDataInstance)
        {
            // Both instances are required; a null for either throws before any property is set, so
            // handlers can rely on both being present.
            this.OldDataInstance = oldDataInstance ??
                throw new ArgumentNullException(nameof(oldDataInstance));
            this.NewDataInstance = newDataInstance ??
                throw new ArgumentNullException(nameof(newDataInstance));
        }
    }
}
