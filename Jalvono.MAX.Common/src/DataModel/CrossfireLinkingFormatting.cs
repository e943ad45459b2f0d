/*
 * Chooses whether linked content keeps destination or source formatting.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum CrossfireLinkingFormatting
    {
        Destination,
        Source
    }
}
