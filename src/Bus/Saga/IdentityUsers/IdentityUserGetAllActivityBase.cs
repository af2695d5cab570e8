/*
 * Stores the identity users carried by a get-all response, then hands the saga on to the next
 * behavior. The upsert is awaited before base.Execute, so a failed save stops the chain before
 * later steps run. The returned pair is the consumer service's inserted and updated entities.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using solneVik.SSO.Core.Bus.Replication.IdentityUsers;
using solneVik.SSO.Core.Domain.IdentityUsers;
using MassTransit;

namespace solneVik.SSO.Core.Bus.Saga.IdentityUsers;

public class IdentityUserGetAllActivityBase : ActivityBase<SagaState, IdentityUserGetAll.Response>
{
    private readonly IIdentityUserConsumerService _consumerService;

    public IdentityUserGetAllActivityBase(IIdentityUserConsumerService consumerService)
    {
        _consumerService = consumerService;
    }


    public override async Task<(IEnumerable<IIdentityUser>, IEnumerable<IIdentityUser>)> Execute(BehaviorContext<SagaState, IdentityUserGetAll.Response> context,
        IBehavior<SagaState, IdentityUserGetAll.Response> next)
    {
        // The message itself is given to the service, with its response and data types as generic
        // arguments.
        var (entitiesInserted, entitiesUpdated) = await _consumerService.AddOrUpdateRangeAsync<IdentityUserGetAll.Response, IdentityUserGetAll.Data>(context.Message, context.CancellationToken);
        await base.Execute(context, next);
        return (entitiesInserted, entitiesUpdated);
    }
}
