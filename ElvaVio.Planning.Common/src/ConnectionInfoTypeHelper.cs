using ElvaVio.Connection;
using System;

namespace ElvaVio.Planning.Common
{
    internal static class ConnectionInfoTypeHelper
    {
        /// <summary>
        /// Determine whether the provided connection is a Financial connection or a Planning one
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        internal static ConnectionType GetConnectionType(this ConnectionInfo info)
        {
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            /// If the data adapter is present, check if it's the Financials data 
            /// adapter. Otherwise, assume it's a Planning connection.
            if (info.DataAdapterId.HasValue && (info.DataAdapterId.Value == 3))
            {
                // Only an adapter id of exactly 3 selects Financials. A missing id or any other
                // value falls through to Planning.
                return ConnectionType.Financials;
            }
            else
            {
                return ConnectionType.Planning;
            }
        }
    }
}
