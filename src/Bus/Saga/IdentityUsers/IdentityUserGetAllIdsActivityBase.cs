/*
 * Removes each stored user of type TUser whose id is missing from the id list in the incoming
 * response, so stored users match that list. Deletions are saved before the saga continues.
 */
using dalrimex.Bus.Saga;
using dalrimex.Bus.Saga.Persistence.Base;
using Microsoft.EntityFrameworkCore;
using MassTransit;
using solneVik.SSO.Core.Domain.IdentityUsers;

namespace solneVik.SSO.Core.Bus.Saga.IdentityUsers;

public class IdentityUserGetAllIdsActivityBase<TUser> : ActivityBase<SagaState, IdentityUserGetAll.IdsResponse>
    where TUser : class, IIdentityUser
{
    private readonly DbContext _dbContext;

    public IdentityUserGetAllIdsActivityBase(DbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public override async Task Execute(BehaviorContext<SagaState, IdentityUserGetAll.IdsResponse> context,
        IBehavior<SagaState, IdentityUserGetAll.IdsResponse> next)
    {
        var dbIds = await _dbContext.Set<TUser>().AsNoTracking().Select(x => x.Id).ToListAsync(context.CancellationToken);

        // Ids in the database but absent from Message.Data are removed. For example, database
        // {1,2,3} and data {2} removes 1 and 3, and empty data removes every user.
        _dbContext.RemoveRange(_dbContext.Set<TUser>().Where(x => dbIds.Except(context.Message.Data).Contains(x.Id)));

        await _dbContext.SaveChangesAsync(context.CancellationToken);

        // The base runs only after the deletions are saved.
        await base.Execute(context, next);
    }
}
