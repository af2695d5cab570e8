// Stand-in for the maker's internal dalrimex.Bus.Replication package, which no registry serves.
using dalrimex.Bus.Saga.Services;
using MassTransit;

namespace dalrimex.Bus.Replication;

/// <summary>
/// Consumer whose Consume gives a result.
/// </summary>
public abstract class MessageConsumerBase<TMessage, TResult> : IConsumer<TMessage>
    where TMessage : class
{
    protected MessageConsumerBase(SagaBusContext sagaBusContext)
    {
    }

    public abstract Task<TResult> Consume(ConsumeContext<TMessage> context);

    Task IConsumer<TMessage>.Consume(ConsumeContext<TMessage> context) => Consume(context);

    protected Task<TResult> Consume(ConsumeContext<TMessage> context, Func<ConsumeContext<TMessage>, Task<TResult>> handler)
        => handler(context);
}
