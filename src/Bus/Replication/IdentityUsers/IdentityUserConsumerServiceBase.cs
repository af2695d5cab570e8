/*
 * Copies identity users from bus messages into a database through the shared DbContext. Each
 * method first loads the stored entities by id, then inserts, updates or deletes them and saves
 * once per call. AutoMapper either builds new entities from a message or copies the message onto
 * entities that are already tracked. Those tracked entities are saved by change tracking, without
 * any explicit Update call.
 */
using System.Linq.Expressions;
using AutoMapper;
using dalrimex.Bus.Contracts;
using Microsoft.EntityFrameworkCore;
using solneVik.SSO.Core.Domain.IdentityUsers;
using solneVik.SSO.Core.Domain.IdentityUsers.Specifications;
using Ardalis.Specification.EntityFrameworkCore;

namespace solneVik.SSO.Core.Bus.Replication.IdentityUsers;

public class IdentityUserConsumerServiceBase<TIdentityUser>
    : IIdentityUserConsumerService
    where TIdentityUser : class, IIdentityUser
{
    protected readonly DbContext DbContext;
    protected readonly IMapper Mapper;

    public IdentityUserConsumerServiceBase(
        DbContext dbContext,
        IMapper mapper)
    {
        DbContext = dbContext;
        Mapper = mapper;
    }

    public virtual async Task<IIdentityUser> AddOrUpdateAsync<TMessage>(
        TMessage message,
        CancellationToken cancellationToken)
        where TMessage : IIdentityUser
    {
        var dbEntity = await DbContext
            .Set<TIdentityUser>()
            .WithSpecification(new IdentityUserByIdSpec(message.Id))
            .FirstOrDefaultAsync(cancellationToken);

        // A missing id means insert, and an existing one means update, so redelivering the same
        // message leaves one row.
        if (dbEntity is null)
        {
            dbEntity = Mapper.Map<TIdentityUser>(message);
            await DbContext.AddAsync(dbEntity, cancellationToken);
        }
        else
        {
            // Copying onto the tracked instance is enough for SaveChangesAsync to write the
            // changed columns.
            Mapper.Map(message, dbEntity);
        }

        await DbContext.SaveChangesAsync(cancellationToken);
        
        return dbEntity;
    }
    
    public virtual async Task<(IEnumerable<IIdentityUser> Created, IEnumerable<IIdentityUser> Updated)> 
        AddOrUpdateRangeAsync<TMessage, TData>(
            TMessage message,
            CancellationToken cancellationToken)
        where TMessage : IDataMessage<TData>
        where TData : IIdentityUser
    {
        // One query fetches every stored row whose id appears in the batch, instead of one lookup
        // per item.
        var dbEntities = await
            DbContext
                .Set<TIdentityUser>()
                .Where(x => message.Data.Select(y => y.Id).Contains(x.Id))
                .ToListAsync(cancellationToken);

        // This is a deferred query, evaluated again by Map and by Except; dbEntities does not
        // change in between, so both see the same items.
        var insertedData = message
            .Data
            .Where(x => dbEntities.TrueForAll(y => x.Id != y.Id));
        
        var insertedEntities = Mapper
            .Map<IEnumerable<TIdentityUser>>(insertedData)
            .ToList();

        var updatedEntities = new List<TIdentityUser>();
        
        foreach (var entityToUpdate in message.Data.Except(insertedData))
        {
            // First cannot throw here: Except removed every item without a stored match.
            var dbEntity = dbEntities.First(s => s.Id == entityToUpdate.Id);
            Mapper.Map(entityToUpdate, dbEntity);
            updatedEntities.Add(dbEntity);
        }

        await DbContext.AddRangeAsync(insertedEntities, cancellationToken);
        // Inserts and updates are written together in this single save.
        await DbContext.SaveChangesAsync(cancellationToken);

        return (insertedEntities, updatedEntities);
    }

    public virtual async Task<bool> RemoveAsync(
        Guid id,
        CancellationToken cancellationToken)
    {
        var dbEntity = await DbContext
            .Set<TIdentityUser>()
            .WithSpecification(new IdentityUserByIdSpec(id))
            .FirstOrDefaultAsync(cancellationToken);

        // Removing an id that is not stored returns false, without an error, so a repeated delete
        // message still completes.
        if (dbEntity is null)
        {
            return false;
        }
        
        DbContext.Remove(dbEntity);
        await DbContext.SaveChangesAsync(cancellationToken);

        return true;
    }
}
