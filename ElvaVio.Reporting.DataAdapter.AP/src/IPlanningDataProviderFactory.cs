/*
 * Abstracts creating a PlanningDataProvider from a credential and instance code, with a
 * response-caching flag or a separate cache-provider method.
 */
using ElvaVio.Connection;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal interface IPlanningDataProviderFactory
    {
        PlanningDataProvider Create(ICredential credential, string instanceCode);
        PlanningDataProvider Create(ICredential credential, bool cacheResponse, string instanceCode);
        PlanningDataProvider CreateCacheProvider(ICredential credential, string instanceCode);
    }
}
