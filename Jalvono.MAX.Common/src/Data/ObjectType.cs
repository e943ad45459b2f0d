/*
 * Object kinds with explicit, non-contiguous values; None is 0, the default. New members need
 * values that don't clash.
 */
namespace Jalvono.MAX.Common.Data
{
    public enum ObjectType
    {
        None = 0,
        Hopper = 1,
        Hierarchy = 2,
        Calendar = 3,
        LocalFolio = 4,
        DynamicFolio = 5,
        Category = 18,
        Folder = 21,
        WordFolio = 41,
        WordLocalFolio = 42,
        DocumentData = 43,
        ExcelFile = 44,
        OsFile = 45,
        Remote = 46,
        Nugget = 47
    }
}
