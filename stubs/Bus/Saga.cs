// Stand-in for the maker's internal dalrimex.Bus.Saga package, which no registry serves.
using dalrimex.Bus.Contracts;
using MassTransit;

namespace dalrimex.Bus.Saga
{
    /// <summary>
    /// Reply that lists every entity of a kind.
    /// </summary>
    public abstract record EntityResponseGetAllBase<TData> : IDataMessage<TData>
    {
        public IEnumerable<TData> Data { get; init; } = [];
    }

    /// <summary>
    /// A saga step; Execute hands on to the next step.
    /// </summary>
    public abstract class ActivityBase<TInstance, TData> : IStateMachineActivity<TInstance, TData>
        where TInstance : class, SagaStateMachineInstance
        where TData : class
    {
        public virtual Task Execute(BehaviorContext<TInstance, TData> context, IBehavior<TInstance, TData> next)
            => next.Execute(context);

        public virtual Task Faulted<TException>(BehaviorExceptionContext<TInstance, TData, TException> context,
            IBehavior<TInstance, TData> next) where TException : Exception
            => next.Faulted(context);

        public void Accept(StateMachineVisitor visitor) => visitor.Visit(this);

        public void Probe(ProbeContext context) => context.CreateScope(GetType().Name);
    }
}

namespace dalrimex.Bus.Saga.Persistence.Base
{
    /// <summary>
    /// State of a saga instance.
    /// </summary>
    public class SagaState : SagaStateMachineInstance
    {
        public Guid CorrelationId { get; set; }

        public string? CurrentState { get; set; }
    }
}

namespace dalrimex.Bus.Saga.Services
{
    /// <summary>
    /// Bus context handed to the consumers.
    /// </summary>
    public class SagaBusContext;
}

namespace dalrimex.Bus.Saga.Contracts
{
    /// <summary>
    /// Command telling that a service is up.
    /// </summary>
    public record IsUpCommand;
}
