/*
 * Tenant counterpart of the identity user activity: upserts tenants from a get-all response
 * through the consumer service, then continues the saga. The save finishes before base.Execute is
 * called. The inserted and updated tenants are returned to the caller.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using solneVik.SSO.Core.Bus.Replication.Tenants;
using solneVik.SSO.Core.Domain.Tenants;
using MassTransit;

namespace solneVik.SSO.Core.Bus.Saga.Tenants;

public class TenantGetAllActivityBase : ActivityBase<SagaState, TenantGetAll.Response>
{
    private readonly ITenantConsumerService _consumerService;

    public TenantGetAllActivityBase(ITenantConsumerService consumerService)
    {
        _consumerService = consumerService;
    }


    public override async Task<(IEnumerable<ITenant>, IEnumerable<ITenant>)> Execute(BehaviorContext<SagaState, TenantGetAll.Response> context,
        IBehavior<SagaState, TenantGetAll.Response> next)
    {
        var (entitiesInserted, entitiesUpdated) = await _consumerService.AddOrUpdateRangeAsync<TenantGetAll.Response, TenantGetAll.Data>(context.Message, context.CancellationToken);
        // If the upsert throws, this line is not reached.
        await base.Execute(context, next);
        return (entitiesInserted, entitiesUpdated);
    }
    
}
