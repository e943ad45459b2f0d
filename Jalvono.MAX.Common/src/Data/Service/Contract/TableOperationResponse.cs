/*
 * Reply to a table operation, carrying the inherited response header plus the chosen table shift.
 */
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    public class TableOperationResponse : ResponseBase
    {
        public ShiftTableType ShiftTableType { get; set; }
    }
}
