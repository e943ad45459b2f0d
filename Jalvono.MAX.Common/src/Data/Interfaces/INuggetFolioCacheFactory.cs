/*
 * Builds a NuggetFolioCache for a category key, key type name and location.
 */
using ElvaVio.OfficeConnect.Locations;

namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface INuggetFolioCacheFactory
    {
        NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, Location location);
    }
}
