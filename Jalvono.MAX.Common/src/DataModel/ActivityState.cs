/*
 * Activity states for content items; Unavailable blocks editing in lock checks.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum ActivityState
    {
        None,
        Close,
        Cancel,
        Executing,
        Fail,
        ReadOnly,
        Unavailable,
        Added
    }
}
