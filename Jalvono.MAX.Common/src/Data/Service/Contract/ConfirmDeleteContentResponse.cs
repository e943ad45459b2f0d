using System.Collections.Generic;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    /// <summary>
    /// Reply to a delete check; the defaults say the delete is not allowed, shift nothing and
    /// nothing is orphaned.
    /// </summary>
    public class ConfirmDeleteContentResponse : ResponseBase
    {
        #region Properties

        /// <summary>
        /// Whether or not the delete is possible
        /// </summary>
        public bool AllowDelete { get; set; }

        /// <summary>
        /// Shift action chosen
        /// </summary>
        public ShiftTableType ShiftTableType { get; set; }

        /// <summary>
        /// Response containing which items have linked content which would be affected by the operation
        /// </summary>
        public List<OrphanedItem> OrphanedItems { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initiializes properties
        /// </summary>
        public ConfirmDeleteContentResponse()
        {
            this.AllowDelete = false;
            this.ShiftTableType = ShiftTableType.None;
            this.OrphanedItems = new List<OrphanedItem>();
        }

        #endregion

    }
}
