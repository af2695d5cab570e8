// Stand-in for Ardalis.Specification.EntityFrameworkCore, which no registry serves here.
namespace Ardalis.Specification.EntityFrameworkCore;

public static class QueryableExtensions
{
    /// <summary>
    /// Applies the specification's filters to the query.
    /// </summary>
    public static IQueryable<T> WithSpecification<T>(this IQueryable<T> source, ISpecification<T> specification)
        where T : class
        => WhereEvaluator.Instance.GetQuery(source, specification);
}
