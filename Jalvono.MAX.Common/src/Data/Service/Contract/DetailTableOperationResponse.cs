using System;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    /// <summary>
    /// Result of a detail table operation; Table holds either a cell or text table.
    /// </summary>
    public class DetailTableOperationResponse
    {
        /// <summary>
        /// Table at the detail level - This is the cell table or text table
        /// </summary>
        public Object Table { get; set; }

        /// <summary>
        /// Detail Table at the Summary Level
        /// </summary>
        public DetailTable DetailTable { get; set; }

        /// <summary>
        /// Status for the operation
        /// </summary>
        public bool Status { get; set; }
    }
}
