using Ardalis.Specification;

namespace solneVik.SSO.Core.Domain.Tenants.Specifications;

/// <summary>
/// Specifications are composite query classes instead of multiple filtering parameters.
/// Every project can have one or more specifications for commonly-used filters.
/// This one represents extracting all Tenants that have a given ID.
/// </summary>
public class TenantByIdSpec : Specification<ITenant>
{
    /// <summary>
    /// Tenant ids are strings compared with ==, so whatever case and collation the database applies
    /// decide the match.
    /// </summary>
    public TenantByIdSpec(string id) => Query.Where(x => x.Id == id);
}
