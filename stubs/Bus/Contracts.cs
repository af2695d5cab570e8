// Stand-in for the maker's internal dalrimex.Bus.Contracts package, which no registry serves.
namespace dalrimex.Bus.Contracts;

/// <summary>
/// A bus message that carries a list of items.
/// </summary>
public interface IDataMessage<TData>
{
    IEnumerable<TData> Data { get; }
}
