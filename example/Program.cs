/*
 * Runs the example from start to finish. It builds the container, recreates the database, prints
 * the declared type of the Tenant Type column and starts an in-memory bus. It then publishes a
 * fixed sequence of tenant and user events and sync replies, one at a time, printing both tables
 * after each. Step waits on ConsumedSignal, which the bus releases after every consume or fault,
 * so each printout comes after the message just published. The sequence covers creates, updates
 * and deletes, full syncs that upsert, and id syncs that remove rows missing from the list.
 */
using Example;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using solneVik.SSO.Core.Bus.Replication.IdentityUsers;
using solneVik.SSO.Core.Bus.Replication.Tenants;
using solneVik.SSO.Core.Bus.Saga.IdentityUsers;
using solneVik.SSO.Core.Bus.Saga.Tenants;
using solneVik.SSO.Core.Domain.Tenants;

var services = new ServiceCollection().AddSso(Caller.ConnectionString);
services.AddMassTransit(Caller.ConfigureBus);
// Disposing the provider at the end also disposes the singletons it built, such as the data
// source.
await using var provider = services.BuildServiceProvider();
await Caller.RecreateDatabaseAsync(provider);

// The same data source EF uses; the raw SQL below bypasses EF.
var dataSource = provider.GetRequiredService<NpgsqlDataSource>();
// format_type reports the column's declared type name, which shows whether Type is stored as the
// PostgreSQL enum.
await using (var typeCommand = dataSource.CreateCommand(
    "SELECT format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'sso.\"Tenant\"'::regclass AND attname = 'Type'"))
{
    Console.WriteLine($"column sso.\"Tenant\".\"Type\" has type {await typeCommand.ExecuteScalarAsync()}");
}

var consumed = new ConsumedSignal();
var bus = provider.GetRequiredService<IBusControl>();
// The observer is connected before StartAsync so no consumption is missed.
bus.ConnectConsumeObserver(consumed);
await bus.StartAsync();

// The ids are kept so later updates, deletes and syncs target the same users.
Guid u1 = Guid.NewGuid(), u2 = Guid.NewGuid(), u3 = Guid.NewGuid();
await Step("tenant a created (BackOffice)", new TenantEvent.Created { Id = "a", Identifier = "alpha", Name = "Alpha", Type = TenantType.BackOffice, AesKey = "key-a" });
await Step("tenant b created (FrontOffice)", new TenantEvent.Created { Id = "b", Identifier = "beta", Name = "Beta", Type = TenantType.FrontOffice, AesKey = "key-b" });
await Step("tenant a updated", new TenantEvent.Updated { Id = "a", Identifier = "alpha", Name = "Alpha renamed", Type = TenantType.BackOffice, AesKey = "key-a2" });
await Step("tenant b deleted", new TenantEvent.Deleted { Id = "b" });
await Step("user 1 created", new IdentityUserEvent.Created { Id = u1, TenantId = "a", Email = "one@example.org" });
await Step("user 2 created", new IdentityUserEvent.Created { Id = u2, TenantId = "a", Email = "two@example.org" });
await Step("user 1 updated", new IdentityUserEvent.Updated { Id = u1, TenantId = "a", Email = "one.new@example.org" });
await Step("user 2 deleted", new IdentityUserEvent.Deleted { Id = u2 });
await Step("tenant full sync: a (stored) and c (new)", new TenantGetAll.Response
{
    Data =
    [
        new TenantGetAll.Data { Id = "a", Identifier = "alpha", Name = "Alpha synced", Type = TenantType.BackOffice, AesKey = "key-a3" },
        new TenantGetAll.Data { Id = "c", Identifier = "gamma", Name = "Gamma", Type = TenantType.FrontOffice, AesKey = "key-c" }
    ]
});
// The id list only removes: tenant a is missing from it and is deleted, while the unknown d is not
// created.
await Step("tenant ids sync: {c, d}, so a goes", new TenantGetAll.IdsResponse { Data = ["c", "d"] });
await Step("user full sync: 1 (stored) and 3 (new)", new IdentityUserGetAll.Response
{
    Data =
    [
        new IdentityUserGetAll.Data { Id = u1, TenantId = "c", Email = "one.synced@example.org" },
        new IdentityUserGetAll.Data { Id = u3, TenantId = "c", Email = "three@example.org" }
    ]
});
await Step("user ids sync: {3}, so 1 goes", new IdentityUserGetAll.IdsResponse { Data = [u3] });

await bus.StopAsync();

async Task Step(string title, object message)
{
    await bus.Publish(message);
    // The semaphore gets one release per consume, including faults. A failed message therefore
    // still moves on and prints unchanged tables, while no consumption within 30 seconds throws.
    if (!await consumed.Signal.WaitAsync(TimeSpan.FromSeconds(30)))
    {
        throw new TimeoutException($"{title}: the message was not consumed");
    }

    Console.WriteLine($"\n== {title}");
    // The cast to text prints the enum's database label rather than a number.
    await Print("SELECT \"Id\", \"Identifier\", \"Name\", \"Type\"::text, \"AesKey\" FROM sso.\"Tenant\" ORDER BY \"Id\"", "Tenant");
    await Print("SELECT \"Id\", \"TenantId\", \"Email\" FROM sso.\"IdentityUser\" ORDER BY \"Email\"", "IdentityUser");
}

async Task Print(string sql, string table)
{
    await using var command = dataSource.CreateCommand(sql);
    await using var reader = await command.ExecuteReaderAsync();
    var rows = 0;
    while (await reader.ReadAsync())
    {
        rows++;
        // Prints each column value of the row, joined with " | ".
        Console.WriteLine($"  {table}: " + string.Join(" | ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
    }

    // An empty table still prints one line so every step shows both tables.
    if (rows == 0)
    {
        Console.WriteLine($"  {table}: (no rows)");
    }
}

/// <summary>
/// Released once each time a consumer or the saga has finished with a message.
/// </summary>
class ConsumedSignal : IConsumeObserver
{
    /// <summary>
    /// Starts at zero so WaitAsync blocks until the first message is consumed.
    /// </summary>
    public SemaphoreSlim Signal { get; } = new(0);

    public Task PreConsume<T>(ConsumeContext<T> context) where T : class => Task.CompletedTask;

    /// <summary>
    /// PreConsume does nothing; only the end of consumption, successful or faulted, counts.
    /// </summary>
    public Task PostConsume<T>(ConsumeContext<T> context) where T : class
    {
        Signal.Release();
        return Task.CompletedTask;
    }

    public Task ConsumeFault<T>(ConsumeContext<T> context, Exception exception) where T : class
    {
        Signal.Release();
        return Task.CompletedTask;
    }
}
