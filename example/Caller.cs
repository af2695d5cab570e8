/*
 * Sets up a local PostgreSQL copy of tenants and identity users and connects it to a MassTransit
 * bus. AddSso builds one NpgsqlDataSource with the SSO enums registered and hands it to
 * SsoDbContext. It also maps incoming payload types onto the local entities and registers the
 * consumer services and saga activities. ConfigureBus adds the create, update and delete event
 * consumers plus SyncStateMachine, whose activities come from the registrations made in AddSso.
 * RecreateDatabaseAsync drops and rebuilds the database from the EF model.
 */
using dalrimex.Bus.Saga.Persistence.Base;
using dalrimex.Bus.Saga.Services;
using MassTransit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using solneVik.SSO.Core;
using solneVik.SSO.Core.Bus.Replication.IdentityUsers;
using solneVik.SSO.Core.Bus.Replication.Tenants;
using solneVik.SSO.Core.Bus.Saga.IdentityUsers;
using solneVik.SSO.Core.Bus.Saga.Tenants;
using solneVik.SSO.Core.Domain.IdentityUsers;
using solneVik.SSO.Core.Domain.Tenants;
using solneVik.SSO.Core.Persistence;

namespace Example;

/// <summary>
/// The part a service using the library writes: its entities, DbContext, map, bus and state machine.
/// </summary>
public class Tenant : ITenant
{
    public string Id { get; set; } = "";
    public string? Identifier { get; set; }
    public string? Name { get; set; }
    public TenantType Type { get; set; }
    public string? AesKey { get; set; }
}

public class IdentityUser : IIdentityUser
{
    public Guid Id { get; set; }
    public string? TenantId { get; set; }
    public string? Email { get; set; }
}

/// <summary>
/// An empty subclass that fixes the library's generic configuration to this service's Tenant type,
/// so ApplyConfiguration can accept it.
/// </summary>
public class TenantMap : TenantConfiguration<Tenant>;

public class IdentityUserMap : IdentityUserConfiguration<IdentityUser>;

/// <summary>
/// The model comes only from the two maps applied below.
/// </summary>
public class SsoDbContext(DbContextOptions<SsoDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfiguration(new TenantMap());
        modelBuilder.ApplyConfiguration(new IdentityUserMap());
    }
}

public class SyncStateMachine : MassTransitStateMachine<SagaState>
{
    /// <summary>
    /// The Event(...) calls in the constructor assign these properties; null! only silences the
    /// nullable warning until then.
    /// </summary>
    public Event<TenantGetAll.Response> Tenants { get; private set; } = null!;
    public Event<TenantGetAll.IdsResponse> TenantIds { get; private set; } = null!;
    public Event<IdentityUserGetAll.Response> Users { get; private set; } = null!;
    public Event<IdentityUserGetAll.IdsResponse> UserIds { get; private set; } = null!;

    public SyncStateMachine()
    {
        // Stores the instance's state name in SagaState.CurrentState.
        InstanceState(x => x.CurrentState);

        // Each reply runs in a saga instance of its own.
        Event(() => Tenants, e => e.CorrelateById(c => c.MessageId!.Value));
        // MessageId is nullable, so a reply without a message id makes .Value throw instead of
        // correlating.
        Event(() => TenantIds, e => e.CorrelateById(c => c.MessageId!.Value));
        Event(() => Users, e => e.CorrelateById(c => c.MessageId!.Value));
        Event(() => UserIds, e => e.CorrelateById(c => c.MessageId!.Value));

        // Each reply starts in the initial state, runs its one activity and finalizes at once, so
        // no instance ever waits for a second message.
        Initially(
            When(Tenants).Activity(a => a.OfType<TenantGetAllActivityBase>()).Finalize(),
            When(TenantIds).Activity(a => a.OfType<TenantGetAllIdsActivityBase<Tenant>>()).Finalize(),
            When(Users).Activity(a => a.OfType<IdentityUserGetAllActivityBase>()).Finalize(),
            When(UserIds).Activity(a => a.OfType<IdentityUserGetAllIdsActivityBase<IdentityUser>>()).Finalize());

        // Finalized instances are removed from the repository, so the one-shot instances do not
        // build up in memory.
        SetCompletedWhenFinalized();
    }
}

public static class Caller
{
    public const string ConnectionVariable = "SSO_CONNECTION_STRING";

    /// <summary>
    /// The environment variable wins; without it a local default is used.
    /// </summary>
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable(ConnectionVariable)
        ?? "Host=localhost;Username=postgres;Password=postgres;Database=sso_example";

    public static IServiceCollection AddSso(this IServiceCollection services, string connectionString)
    {
        // The enums are registered here for raw Npgsql reads and mapped again through MapSSOEnums
        // for EF, so both paths handle TenantType.
        var dataSourceBuilder = new NpgsqlDataSourceBuilder(connectionString);
        dataSourceBuilder.RegisterSSOEnums();
        // One singleton data source serves every scoped context and any raw command that resolves
        // NpgsqlDataSource.
        services.AddSingleton(dataSourceBuilder.Build());
        services.AddDbContext<SsoDbContext>((provider, options) =>
            options.UseNpgsql(provider.GetRequiredService<NpgsqlDataSource>(), npgsql => npgsql.MapSSOEnums()));
        // Resolving plain DbContext returns the same scoped SsoDbContext instance, not a second
        // context.
        services.AddScoped<DbContext>(provider => provider.GetRequiredService<SsoDbContext>());

        // Maps each incoming event or sync payload to the entity it is replicated into.
        services.AddAutoMapper(cfg =>
        {
            cfg.CreateMap<TenantEvent.Created, Tenant>();
            cfg.CreateMap<TenantEvent.Updated, Tenant>();
            cfg.CreateMap<TenantGetAll.Data, Tenant>();
            cfg.CreateMap<IdentityUserEvent.Created, IdentityUser>();
            cfg.CreateMap<IdentityUserEvent.Updated, IdentityUser>();
            cfg.CreateMap<IdentityUserGetAll.Data, IdentityUser>();
        });

        services.AddSingleton<SagaBusContext>();
        // Scoped, so each message's services share that scope's single SsoDbContext.
        services.AddScoped<ITenantConsumerService, TenantConsumerServiceBase<Tenant>>();
        services.AddScoped<IIdentityUserConsumerService, IdentityUserConsumerServiceBase<IdentityUser>>();
        // The state machine's OfType activities are resolved from the container, so each activity
        // must be registered here.
        services.AddScoped<TenantGetAllActivityBase>();
        services.AddScoped<TenantGetAllIdsActivityBase<Tenant>>();
        services.AddScoped<IdentityUserGetAllActivityBase>();
        services.AddScoped<IdentityUserGetAllIdsActivityBase<IdentityUser>>();
        return services;
    }

    public static void ConfigureBus(IBusRegistrationConfigurator bus)
    {
        bus.AddConsumer<TenantEventConsumerBase.Created>();
        bus.AddConsumer<TenantEventConsumerBase.Updated>();
        bus.AddConsumer<TenantEventConsumerBase.Deleted>();
        bus.AddConsumer<IdentityUserEventConsumerBase.Created>();
        bus.AddConsumer<IdentityUserEventConsumerBase.Updated>();
        bus.AddConsumer<IdentityUserEventConsumerBase.Deleted>();
        // Saga instances live only in process memory.
        bus.AddSagaStateMachine<SyncStateMachine, SagaState>().InMemoryRepository();
        // Creates a receive endpoint for every consumer and the saga registered above.
        bus.UsingInMemory((context, cfg) => cfg.ConfigureEndpoints(context));
    }

    /// <summary>
    /// Builds the schema with EnsureCreated rather than migrations, and all existing data is lost.
    /// A scope is needed because SsoDbContext is scoped.
    /// </summary>
    public static async Task RecreateDatabaseAsync(IServiceProvider provider)
    {
        using var scope = provider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<SsoDbContext>();
        await dbContext.Database.EnsureDeletedAsync();
        await dbContext.Database.EnsureCreatedAsync();
    }
}
