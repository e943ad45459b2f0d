using System.Collections.Generic;
using System.Linq;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    internal partial class TimeResponseCacheHandler
    {
        /// <summary>
        /// The stored periods with their properties, in sort order, so that each parent comes before its children.
        /// </summary>
        private static IEnumerable<PeriodQueryResult> GetPeriods(PlanningDbContext planningDbContext)
        {
            return GetElements(planningDbContext, ModelElementType.Time)
                .Join(planningDbContext.PeriodProperties,
                      element => element.Id,
                      property => property.ElementId,
                      (element, property) => new PeriodQueryResult { Period = element, Properties = property })
                .ToList();
        }
    }
}
