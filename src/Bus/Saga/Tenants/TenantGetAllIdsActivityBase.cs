/*
 * Deletes local tenants whose ids are absent from an ids response, so the local table holds no
 * tenant the sender no longer lists. Deletions are saved before the saga moves on.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using solneVik.SSO.Core.Domain.Tenants;
using MassTransit;
using Microsoft.EntityFrameworkCore;

namespace solneVik.SSO.Core.Bus.Saga.Tenants;

public class TenantGetAllIdsActivityBase<TTenant> 
    : ActivityBase<SagaState, TenantGetAll.IdsResponse>
    where TTenant : class, ITenant
{
    private readonly DbContext _dbContext;

    public TenantGetAllIdsActivityBase(DbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public override async Task Execute(BehaviorContext<SagaState, TenantGetAll.IdsResponse> context,
        IBehavior<SagaState, TenantGetAll.IdsResponse> next)
    {
        // Untracked read of every stored id; only the ids are needed here.
        var dbIds = await _dbContext.Set<TTenant>().AsNoTracking().Select(x => x.Id)
            .ToListAsync(context.CancellationToken);
        // With stored ids {a,b,c} and message ids {b}, a and c are removed. An empty id list in
        // the message removes every stored tenant.
        _dbContext.RemoveRange(_dbContext.Set<TTenant>().Where(x => dbIds.Except(context.Message.Data).Contains(x.Id)));
        await _dbContext.SaveChangesAsync(context.CancellationToken);
        await base.Execute(context, next);
    }
}
