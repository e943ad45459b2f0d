/*
 * Host application contract: a ribbon client, lookup of open container clients by document id,
 * full name or identity, and running an action as busy. Both type parameters are covariant.
 */
using ElvaVio.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IApplicationClient<out TRibbonClient, out TContainerClient>
        where TRibbonClient : IRibbonClient
        where TContainerClient : IDocumentContainerClient
    {
        TRibbonClient RibbonClient { get; }

        IEnumerable<TContainerClient> GetAllOpenContainerClients();

        TContainerClient GetContainerClient(Guid documentId);

        TContainerClient GetContainerClient(string fullName);

        TContainerClient GetContainerClient(Identity containerIdentity);

        void ExecuteAsBusy(Action action);
    }
}
