/*
 * Holds the BalanceTypeEnum choices for how a calendar balance is taken.
 */
namespace Jalvono.MAX.Common.Data
{
    public static class Calendar
    {
        public enum BalanceTypeEnum
        {
            Movement,
            BeginningBalance,
            Snapshot,
            None
        };
    }
}
