using System.Collections.Generic;
using System.Linq;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <inheritdoc />
    internal partial class LevelResponseCacheHandler
    {
        /// <summary>
        /// The stored levels with their properties, in sort order, so that each parent comes before its children.
        /// </summary>
        private static IEnumerable<LevelQueryResult> GetLevels(PlanningDbContext planningDbContext)
        {
            return GetElements(planningDbContext, ModelElementType.Level)
                .Join(planningDbContext.LevelProperties,
                      element => new { element.Id, element.EntityId },
                      property => new { Id = property.ElementId, property.EntityId },
                      (element, property) => new LevelQueryResult { Level = element, LevelProperties = property })
                .ToList();
        }
    }
}
