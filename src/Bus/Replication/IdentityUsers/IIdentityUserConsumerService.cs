using solneVik.SSO.Core.Domain.IdentityUsers;

namespace solneVik.SSO.Core.Bus.Replication.IdentityUsers;

/// <summary>
/// Service that replicates identity users from bus messages; the message itself must implement
/// IIdentityUser so its fields can be applied directly.
/// </summary>
public interface IIdentityUserConsumerService
{
    Task<IIdentityUser> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IIdentityUser;

    /// <summary>
    /// Returns created and updated users as separate sequences, so callers can tell which entries
    /// already existed.
    /// </summary>
    Task<(IEnumerable<IIdentityUser> Created, IEnumerable<IIdentityUser> Updated)> AddOrUpdateRangeAsync
        <TMessage, TData>(TMessage message, CancellationToken cancellationToken)
        where TMessage : dalrimex.Bus.Contracts.IDataMessage<TData>
        where TData : IIdentityUser;

    Task<bool> RemoveAsync(Guid id, CancellationToken cancellationToken);
}
