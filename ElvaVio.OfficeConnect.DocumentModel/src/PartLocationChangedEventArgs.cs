using ElvaVio.OfficeConnect.Locations;
using System;
using System.ComponentModel.Composition;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// The arguments that will describe what change occured to the location.
    /// </summary>
    public class PartLocationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the original location of the part.
        /// </summary>
        public Location OriginalLocation { get; }

        /// <summary>
        /// The part changed event args.
        /// </summary>
        public Part Part { get; }

        /// <summary>
        /// Initializes a new <see cref="PartLocationChangedEventArgs"/>.
        /// </summary>
        /// <param name="originalLocation">Original location of the part.</param>
        /// <param name="part">Part that location changed.</param>
        public PartLocationChangedEventArgs(Location originalLocation, Part part)
        {
            // Both arguments are required, so handlers can always read the old location and the
            // part.
            this.OriginalLocation = originalLocation ?? throw new ArgumentNullException(nameof(originalLocation));
            this.Part = part ?? throw new ArgumentNullException(nameof(part));
        }
    }
}
