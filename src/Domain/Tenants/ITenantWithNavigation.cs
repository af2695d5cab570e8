/*
 * Extends the tenant shape with a read-only collection of its users.
 */
using solneVik.SSO.Core.Domain.IdentityUsers;

namespace solneVik.SSO.Core.Domain.Tenants;

public interface ITenantWithNavigation : ITenant
{
    ICollection<IIdentityUserWithNavigation> Users { get; }
}
