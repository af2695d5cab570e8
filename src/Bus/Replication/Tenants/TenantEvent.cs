/*
 * Defines the tenant replication messages and the consumers that handle them. Created and Updated
 * carry Id, Identifier, Name, Type and an AES key string. Both consumers pass the message as the
 * ITenant to ITenantConsumerService.AddOrUpdateAsync. Deleted carries only the string Id and goes
 * to RemoveAsync. Each consumer runs its call through the inherited Consume helper with the
 * context's cancellation token.
 */
using MassTransit;
using solneVik.SSO.Core.Domain.Tenants;
using dalrimex.Bus.Saga.Services;
using System.Threading;
using System.Threading.Tasks;

namespace solneVik.SSO.Core.Bus.Replication.Tenants;

public static class TenantEvent
{
    public record Created : ITenant
    {
        public string Id { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public TenantType Type { get; set; }

        /// <summary>
        /// AesKey is the only required member. An initializer may leave Id, Identifier and Name
        /// unset, but it must supply the key.
        /// </summary>
        public required string AesKey { get; set; }
    }

    public record Updated : ITenant
    {
        public string Id { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public TenantType Type { get; set; }

        public required string AesKey { get; set; }
    }

    public record Deleted
    {
        /// <summary>
        /// Tenant ids are strings, unlike the Guid ids of identity users, so RemoveAsync here takes
        /// a string.
        /// </summary>
        public string Id { get; set; }
    }
}

public static class TenantEventConsumerBase
{
    public class Created(SagaBusContext sagaBusContext,
        ITenantConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<TenantEvent.Created, ITenant>(sagaBusContext)
    {
        private readonly ITenantConsumerService _consumerService = consumerService;

        public override Task<ITenant> Consume(ConsumeContext<TenantEvent.Created> context)
        {
            // The message is handed over as the ITenant, so its AesKey reaches the service along
            // with the other fields.
            return Consume(context, async (ctx) => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
        }
    }

    public class Updated(SagaBusContext sagaBusContext,
        ITenantConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<TenantEvent.Updated, ITenant>(sagaBusContext)
    {
        private readonly ITenantConsumerService _consumerService = consumerService;

        public override Task<ITenant> Consume(ConsumeContext<TenantEvent.Updated> context)
        {
            // This is the same call as Created, so the service cannot tell an update from a
            // creation.
            return Consume(context, async (ctx) => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
        }
    }

    public class Deleted(SagaBusContext sagaBusContext,
        ITenantConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<TenantEvent.Deleted, bool>(sagaBusContext)
    {
        private readonly ITenantConsumerService _consumerService = consumerService;

        public override Task<bool> Consume(ConsumeContext<TenantEvent.Deleted> context)
        {
            // The result is the bool from RemoveAsync, which matches the bool type argument given
            // to the base class.
            return Consume(context, async (ctx) => await _consumerService.RemoveAsync(ctx.Message.Id, ctx.CancellationToken));
        }
    }
}
