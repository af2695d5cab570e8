/*
 * xUnit tests that run each replication and sync job through Caller's AddSso and ConfigureBus,
 * using MassTransit's test harness and a real PostgreSQL database. xUnit makes a new instance per
 * test, and InitializeAsync drops and recreates the database, so no test sees another's rows.
 * Publish stamps a known message id and waits until the harness records that message as consumed.
 * Tenants and Users then read the tables back as ordered strings for exact comparison. Other tests
 * call the consumer services directly, check the enum column type, send commands through their own
 * queues, and check that a failing sync stores nothing.
 */
using Example;
using MassTransit;
using MassTransit.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using solneVik.SSO.Core;
using solneVik.SSO.Core.Bus.Commands;
using solneVik.SSO.Core.Bus.Replication.IdentityUsers;
using solneVik.SSO.Core.Bus.Replication.Tenants;
using solneVik.SSO.Core.Bus.Saga.IdentityUsers;
using solneVik.SSO.Core.Bus.Saga.Tenants;
using solneVik.SSO.Core.Domain.Tenants;
using Xunit;

namespace Tests;

/// <summary>
/// Each job through the example's caller part, on MassTransit's test harness and PostgreSQL.
/// </summary>
public sealed class JobTests : IAsyncLifetime
{
    private ServiceProvider _provider = null!;
    private ITestHarness _harness = null!;

    public async Task InitializeAsync()
    {
        // Keeps the example's connection settings but switches the database, so tests never touch
        // the example's data.
        var connectionString = new NpgsqlConnectionStringBuilder(Caller.ConnectionString) { Database = "sso_tests" };
        var services = new ServiceCollection().AddSso(connectionString.ConnectionString);
        services.AddMassTransitTestHarness(Caller.ConfigureBus);
        _provider = services.BuildServiceProvider();
        // Recreated for every test, since InitializeAsync runs once per test.
        await Caller.RecreateDatabaseAsync(_provider);
        _harness = _provider.GetRequiredService<ITestHarness>();
        await _harness.Start();
    }

    public async Task DisposeAsync()
    {
        // The harness stops before the provider that owns the bus is disposed.
        await _harness.Stop();
        await _provider.DisposeAsync();
    }

    [Fact]
    public async Task TenantEvents_ReplicateIntoTenantTable()
    {
        await Publish(new TenantEvent.Created { Id = "a", Identifier = "alpha", Name = "Alpha", Type = TenantType.BackOffice, AesKey = "k1" });
        await Publish(new TenantEvent.Created { Id = "b", Identifier = "beta", Name = "Beta", Type = TenantType.FrontOffice, AesKey = "k2" });
        await Publish(new TenantEvent.Updated { Id = "a", Identifier = "alpha", Name = "Alpha 2", Type = TenantType.FrontOffice, AesKey = "k3" });
        await Publish(new TenantEvent.Deleted { Id = "b" });
        // Trace: a and b created, a updated to Alpha 2 and FrontOffice, b deleted, so one row
        // remains. The type appears as its database label front_office because Tenants builds the
        // string in the query.
        Assert.Equal(["a Alpha 2 front_office k3"], await Tenants());

        // A Created event for an existing id overwrites the row rather than failing or adding a
        // second one.
        await Publish(new TenantEvent.Created { Id = "a", Identifier = "alpha", Name = "Alpha 3", Type = TenantType.BackOffice, AesKey = "k4" });
        Assert.Equal(["a Alpha 3 back_office k4"], await Tenants());

        using var scope = _provider.CreateScope();
        // Removing an unknown id reports false and leaves the table as it was.
        Assert.False(await scope.ServiceProvider.GetRequiredService<ITenantConsumerService>().RemoveAsync("missing", default));
        Assert.Equal(["a Alpha 3 back_office k4"], await Tenants());
    }

    [Fact]
    public async Task IdentityUserEvents_ReplicateIntoIdentityUserTable()
    {
        Guid one = Guid.NewGuid(), two = Guid.NewGuid();
        await Publish(new IdentityUserEvent.Created { Id = one, TenantId = "a", Email = "one@x" });
        await Publish(new IdentityUserEvent.Created { Id = two, TenantId = "a", Email = "two@x" });
        await Publish(new IdentityUserEvent.Updated { Id = one, TenantId = "b", Email = "one.new@x" });
        await Publish(new IdentityUserEvent.Deleted { Id = two });
        Assert.Equal([$"{one} b one.new@x"], await Users());
    }

    [Fact]
    public async Task TenantFullSync_UpsertsThenRemovesTenantsMissingFromIds()
    {
        await Publish(new TenantEvent.Created { Id = "a", Identifier = "alpha", Name = "Alpha", Type = TenantType.BackOffice, AesKey = "k1" });
        // Full sync updates the stored a and inserts the new b.
        await Publish(new TenantGetAll.Response { Data = [TenantData("a", "Alpha 2"), TenantData("b", "Beta")] });
        Assert.Equal(["a Alpha 2 front_office key", "b Beta front_office key"], await Tenants());

        using (var scope = _provider.CreateScope())
        {
            // Calling the service directly exposes its result: c was not stored, so it is created,
            // while b already was, so it is updated.
            var result = await scope.ServiceProvider.GetRequiredService<ITenantConsumerService>()
                .AddOrUpdateRangeAsync<TenantGetAll.Response, TenantGetAll.Data>(
                    new TenantGetAll.Response { Data = [TenantData("b", "Beta 2"), TenantData("c", "Gamma")] }, default);
            Assert.Equal(["c"], result.Created.Select(x => x.Id));
            Assert.Equal(["b"], result.Updated.Select(x => x.Id));
        }

        // a is absent from the ids and is removed, b and c stay, and d is not created.
        await Publish(new TenantGetAll.IdsResponse { Data = ["b", "c", "d"] });
        Assert.Equal(["b Beta 2 front_office key", "c Gamma front_office key"], await Tenants());
    }

    [Fact]
    public async Task IdentityUserFullSync_UpsertsThenRemovesUsersMissingFromIds()
    {
        Guid one = Guid.NewGuid(), two = Guid.NewGuid(), three = Guid.NewGuid();
        await Publish(new IdentityUserEvent.Created { Id = one, TenantId = "a", Email = "one@x" });
        await Publish(new IdentityUserGetAll.Response { Data = [UserData(one, "one.new@x"), UserData(two, "two@x")] });
        // The full sync updates one's email and inserts two; both keep tenant a from UserData.
        Assert.Equal([$"{one} a one.new@x", $"{two} a two@x"], await Users());

        using (var scope = _provider.CreateScope())
        {
            // three is new and two already stored, so they split into Created and Updated.
            var result = await scope.ServiceProvider.GetRequiredService<IIdentityUserConsumerService>()
                .AddOrUpdateRangeAsync<IdentityUserGetAll.Response, IdentityUserGetAll.Data>(
                    new IdentityUserGetAll.Response { Data = [UserData(two, "two@x"), UserData(three, "three@x")] }, default);
            Assert.Equal([three], result.Created.Select(x => x.Id));
            Assert.Equal([two], result.Updated.Select(x => x.Id));
        }

        await Publish(new IdentityUserGetAll.IdsResponse { Data = [two, three] });
        // Users orders by Email, so three@x comes before two@x whatever the ids.
        Assert.Equal([$"{three} a three@x", $"{two} a two@x"], await Users());
    }

    [Fact]
    public async Task TenantType_IsStoredAsSsoTenantType()
    {
        using (var scope = _provider.CreateScope())
        {
            var dbContext = scope.ServiceProvider.GetRequiredService<SsoDbContext>();
            dbContext.Add(new Tenant { Id = "f", Identifier = "f", Name = "Front", Type = TenantType.FrontOffice, AesKey = "k" });
            await dbContext.SaveChangesAsync();
        }

        var dataSource = _provider.GetRequiredService<NpgsqlDataSource>();
        await using var typeCommand = dataSource.CreateCommand(
            "SELECT format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'sso.\"Tenant\"'::regclass AND attname = 'Type'");
        // The column is declared with the schema-qualified snake_case enum type, not text or
        // integer.
        Assert.Equal("sso.tenant_type", await typeCommand.ExecuteScalarAsync());

        await using var command = dataSource.CreateCommand("SELECT \"Type\" FROM sso.\"Tenant\"");
        await using var reader = await command.ExecuteReaderAsync();
        Assert.True(await reader.ReadAsync());
        // Reading the value as TenantType works only because the data source has the enum
        // registered.
        Assert.Equal(TenantType.FrontOffice, reader.GetFieldValue<TenantType>(0));
    }

    [Fact]
    public async Task Commands_ArriveAsSent()
    {
        // Each command goes to a fresh queue with a handler of its own, so other consumers cannot
        // take it.
        await Arrives(new TenantCommand.Create("t1", "tenant-one", "Tenant One"));
        await Arrives(new IdentityUserCommand.Create("t1", "a@x", "Ada", "Lovelace"));
        await Arrives(new IdentityUserCommand.Invite { TenantId = "t1", Email = "b@x", Culture = "de-CH" });
        await Arrives(new ClientCommand.AddUris("web", "https://a", "https://a/in", "https://a/out"));
        await Arrives(new SsoIsUp());
    }

    [Fact]
    public async Task TenantFullSync_WithoutName_FailsAndStoresNothing()
    {
        // The with expression copies the record and only nulls Name.
        var nameless = TenantData("b", "x") with { Name = null };
        var messageId = await Publish(new TenantGetAll.Response { Data = [TenantData("a", "Alpha"), nameless] });

        // The consumption is recorded with an exception. The empty table shows that the valid a
        // was not stored either, so the whole batch fails together.
        Assert.NotNull(_harness.Consumed.Select<TenantGetAll.Response>(x => x.Context.MessageId == messageId).Single().Exception);
        Assert.Empty(await Tenants());
    }

    private static TenantGetAll.Data TenantData(string id, string name) =>
        new() { Id = id, Identifier = id, Name = name, Type = TenantType.FrontOffice, AesKey = "key" };

    private static IdentityUserGetAll.Data UserData(Guid id, string email) => new() { Id = id, TenantId = "a", Email = email };

    /// <summary>
    /// Publishes the message and waits until the bus has consumed it.
    /// </summary>
    private async Task<Guid> Publish<T>(T message) where T : class
    {
        // A known message id lets the harness lookup match this message rather than an earlier one
        // of the same type; the failure test uses the returned id.
        var messageId = NewId.NextGuid();
        await _harness.Bus.Publish(message, context => context.MessageId = messageId);
        // Any waits until the harness records the consumption or its own timeout passes; faulted
        // consumptions are recorded too.
        Assert.True(await _harness.Consumed.Any<T>(x => x.Context.MessageId == messageId));
        return messageId;
    }

    /// <summary>
    /// Sends the command to a queue of its own and checks that the handler there receives it unchanged.
    /// </summary>
    private async Task Arrives<T>(T sent) where T : class
    {
        var queue = NewId.NextGuid().ToString();
        var received = new TaskCompletionSource<T>();
        // Waiting for Ready makes sure the endpoint exists before the send below.
        await _harness.Bus.ConnectReceiveEndpoint(queue, e => e.Handler<T>(context =>
        {
            received.SetResult(context.Message);
            return Task.CompletedTask;
        })).Ready;

        // The short queue: address resolves to the endpoint connected above by its name.
        await (await _harness.Bus.GetSendEndpoint(new Uri($"queue:{queue}"))).Send(sent);
        // Compares the received message with the one sent and fails if nothing arrives within 30
        // seconds.
        Assert.Equal(sent, await received.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    private async Task<List<string>> Tenants()
    {
        using var scope = _provider.CreateScope();
        // The concatenation runs in the query, so Type comes back as its database label, e.g.
        // front_office.
        return await scope.ServiceProvider.GetRequiredService<SsoDbContext>().Set<Tenant>().OrderBy(x => x.Id)
            .Select(x => x.Id + " " + x.Name + " " + x.Type + " " + x.AesKey).ToListAsync();
    }

    private async Task<List<string>> Users()
    {
        using var scope = _provider.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<SsoDbContext>().Set<IdentityUser>().OrderBy(x => x.Email)
            .Select(x => x.Id + " " + x.TenantId + " " + x.Email).ToListAsync();
    }
}
