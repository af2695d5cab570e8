/*
 * Contract for applying replicated tenant data: single upserts, batch upserts that report created
 * and updated tenants separately, and removal.
 */
using solneVik.SSO.Core.Domain.Tenants;

namespace solneVik.SSO.Core.Bus.Replication.Tenants;

public interface ITenantConsumerService
{
    Task<ITenant> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken)
        where TMessage : ITenant;

    Task<(IEnumerable<ITenant> Created, IEnumerable<ITenant> Updated)> AddOrUpdateRangeAsync
        <TMessage, TData>(TMessage message, CancellationToken cancellationToken)
        where TMessage : dalrimex.Bus.Contracts.IDataMessage<TData>
        where TData : ITenant;

    /// <summary>
    /// Removes by the tenant's string key, whereas the user consumer service removes by Guid.
    /// </summary>
    Task<bool> RemoveAsync(string id, CancellationToken cancellationToken);
}
