/*
 * Applies replicated tenant messages to an EF Core store through single upserts, batch upserts and
 * deletes, each keyed by tenant id. Each method ends with one SaveChangesAsync call. Single-id
 * lookups go through TenantByIdSpec, and AutoMapper copies message data onto entities. The batch
 * path splits incoming data into new and existing records before saving.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.Specification.EntityFrameworkCore;
using AutoMapper;
using dalrimex.Bus.Contracts;
using Microsoft.EntityFrameworkCore;
using solneVik.SSO.Core.Domain.Tenants;
using solneVik.SSO.Core.Domain.Tenants.Specifications;

namespace solneVik.SSO.Core.Bus.Replication.Tenants;

public class TenantConsumerServiceBase<TTenant> : ITenantConsumerService where TTenant : class, ITenant
{
    protected readonly DbContext DbContext;
    protected readonly IMapper   Mapper;

    public TenantConsumerServiceBase(DbContext dbContext, IMapper mapper)
    {
        DbContext = dbContext;
        Mapper    = mapper;
    }

    public virtual async Task<ITenant> AddOrUpdateAsync<TMessage>(TMessage message, CancellationToken cancellationToken)
        where TMessage : ITenant
    {
        var entityToUpdate = await DbContext.Set<TTenant>()
                                            .WithSpecification(new TenantByIdSpec(message.Id))
                                            .FirstOrDefaultAsync(cancellationToken);
        if (entityToUpdate is null)
        {
            entityToUpdate = Mapper.Map<TTenant>(message);
            await DbContext.AddAsync(entityToUpdate, cancellationToken);
        }
        else
        {
            // Maps the message onto the loaded instance in place, so the update reaches the
            // database through the context's tracking of that instance.
            Mapper.Map(message, entityToUpdate);
        }

        await DbContext.SaveChangesAsync(cancellationToken);
        return entityToUpdate;
    }

    public virtual async Task<(IEnumerable<ITenant> Created, IEnumerable<ITenant> Updated)> AddOrUpdateRangeAsync<TMessage, TData>(TMessage message, CancellationToken cancellationToken)
        where TMessage : IDataMessage<TData>
        where TData : ITenant
    {
        // One query loads every stored tenant whose id appears anywhere in the batch.
        var dbEntities = await DbContext.Set<TTenant>()
                                        .Where(x => message.Data
                                                           .Select(y => y.Id)
                                                           .Contains(x.Id))
                                        .ToListAsync(cancellationToken);

        // newData is deferred and is evaluated again by Mapper.Map and Except, but dbEntities does
        // not change between them, so both see the same split. For example, batch ids A, B and C
        // with only A stored yields new B and C and updated A.
        var newData = message.Data
                             .Where(x => dbEntities
                                        .TrueForAll(y => x.Id != y.Id));

        var newEntities = Mapper.Map<IEnumerable<TTenant>>(newData)
                                .ToList();

        var updatedEntities = new List<TTenant>();
        // Except yields distinct items, so equal duplicates in the batch are mapped only once.
        foreach (var entityToUpdate in message.Data
                                              .Except(newData))
        {
            // This First call cannot miss, because an item is left out of newData only when
            // dbEntities holds its id.
            var dbEntity = dbEntities.First(s => s.Id == entityToUpdate.Id);
            Mapper.Map(entityToUpdate, dbEntity);
            updatedEntities.Add(dbEntity);
        }

        // The inserts and the in-place updates are written together by the single save below.
        await DbContext.AddRangeAsync(newEntities, cancellationToken);
        await DbContext.SaveChangesAsync(cancellationToken);
        return (newEntities, updatedEntities);
    }

    public virtual async Task<bool> RemoveAsync(string id, CancellationToken cancellationToken)
    {
        var entityToDelete = await DbContext.Set<TTenant>()
                                            .WithSpecification(new TenantByIdSpec(id))
                                            .FirstOrDefaultAsync(cancellationToken);

        if (entityToDelete is null)
        {
            // A missing tenant returns false, without an error, so a repeated delete message for the
            // same id still completes.
            return false;
        }

        DbContext.Remove(entityToDelete);
        await DbContext.SaveChangesAsync(cancellationToken);
        return true;
    }
}
