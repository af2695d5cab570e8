/*
 * Filters identity users to the one with the given id.
 */
using Ardalis.Specification;

namespace solneVik.SSO.Core.Domain.IdentityUsers.Specifications;

public class IdentityUserByIdSpec : Specification<IIdentityUser>
{
    public IdentityUserByIdSpec(Guid id) => Query.Where(x => x.Id == id);
}
