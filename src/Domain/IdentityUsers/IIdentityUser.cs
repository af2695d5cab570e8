/*
 * Minimal user shape: a Guid key plus optional tenant id and email.
 */
namespace solneVik.SSO.Core.Domain.IdentityUsers;

public interface IIdentityUser
{
    Guid Id { get; set; }

    string? TenantId { get; set; }

    string? Email { get; set; }
}
