/*
 * Extends the user shape with a read-only reference to its tenant.
 */
using solneVik.SSO.Core.Domain.Tenants;

namespace solneVik.SSO.Core.Domain.IdentityUsers;

public interface IIdentityUserWithNavigation : IIdentityUser
{
    ITenant Tenant { get; }
}
