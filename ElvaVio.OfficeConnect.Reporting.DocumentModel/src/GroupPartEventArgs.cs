using System;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
    {
    /// <summary>
    /// Used by reference to carry the part that is being fetched for a group.
    /// </summary>
    public class GroupPartEventArgs : EventArgs
        {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="part"></param>
        public GroupPartEventArgs(Part part)
            {
            // A null part throws at construction, so handlers can rely on Part being set.
            Part = part ?? throw new ArgumentNullException(nameof(part));
            }

        /// <summary>
        /// Gets the part.
        /// </summary>
        /// <value>The part.</value>
        public Part Part { get; }
        }
    }
