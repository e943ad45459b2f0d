using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Embellishment;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    public class TableOperationResponse : ResponseBase
    {
        public ShiftTableType ShiftTableType { get; set; }
    }
}
