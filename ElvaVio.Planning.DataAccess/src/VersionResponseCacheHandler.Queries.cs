using System.Collections.Generic;
using System.Linq;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    internal partial class VersionResponseCacheHandler
    {
        /// <summary>
        /// The stored versions with their properties, in sort order, so that each parent comes before its children.
        /// </summary>
        private static IEnumerable<VersionQueryResult> GetVersions(PlanningDbContext planningDbContext)
        {
            return GetElements(planningDbContext, ModelElementType.Version)
                .Join(planningDbContext.VersionProperties,
                      element => element.Id,
                      property => property.ElementId,
                      (element, property) => new VersionQueryResult { Version = element, VersionProperties = property })
                .ToList();
        }
    }
}
