/*
 * Handles the three identity user replication messages by passing each one, with a delegate, to
 * the inherited Consume helper. The delegate calls IIdentityUserConsumerService with the message's
 * cancellation token. Created and Updated both go to AddOrUpdateAsync with the message itself as
 * the user. Deleted goes to RemoveAsync with only the Id.
 */
using MassTransit;
using solneVik.SSO.Core.Domain.IdentityUsers;
using dalrimex.Bus.Saga.Services;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace solneVik.SSO.Core.Bus.Replication.IdentityUsers;

public static class IdentityUserEventConsumerBase
{
    public class Created(SagaBusContext sagaBusContext,
        IIdentityUserConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<IdentityUserEvent.Created, IIdentityUser>(sagaBusContext)
    {
        private readonly IIdentityUserConsumerService _consumerService = consumerService;

        public override Task<IIdentityUser> Consume(ConsumeContext<IdentityUserEvent.Created> context)
        {
            // The message record itself is handed over as the IIdentityUser, so every field it
            // carries reaches the service, including any that are null.
            return Consume(context, async (ctx) => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
        }
    }

    public class Updated(SagaBusContext sagaBusContext,
        IIdentityUserConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<IdentityUserEvent.Updated, IIdentityUser>(sagaBusContext)
    {
        private readonly IIdentityUserConsumerService _consumerService = consumerService;

        public override Task<IIdentityUser> Consume(ConsumeContext<IdentityUserEvent.Updated> context)
        {
            // This is the same call as Created, so the service cannot tell which of the two events
            // arrived.
            return Consume(context, async (ctx) => await _consumerService.AddOrUpdateAsync(ctx.Message, ctx.CancellationToken));
        }
    }

    public class Deleted(SagaBusContext sagaBusContext,
        IIdentityUserConsumerService consumerService) : dalrimex.Bus.Replication.MessageConsumerBase<IdentityUserEvent.Deleted, bool>(sagaBusContext)
    {
        private readonly IIdentityUserConsumerService _consumerService = consumerService;

        public override Task<bool> Consume(ConsumeContext<IdentityUserEvent.Deleted> context)
        {
            // Deleted carries no user data, so only its Guid is forwarded. This consumer's result
            // is the bool from RemoveAsync rather than a user.
            return Consume(context, async (ctx) => await _consumerService.RemoveAsync(ctx.Message.Id, ctx.CancellationToken));
        }
    }
}
