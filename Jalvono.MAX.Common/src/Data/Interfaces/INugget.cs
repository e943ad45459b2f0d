/*
 * A collectable data object that also carries a NuggetInfo.
 */
namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface INugget : ICollectableDataObject
    {
        NuggetInfo Info { get; set; }
    }
}
