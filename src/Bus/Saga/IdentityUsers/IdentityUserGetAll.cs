using MassTransit;
using solneVik.SSO.Core.Domain.IdentityUsers;
using dalrimex.Bus.Saga;

namespace solneVik.SSO.Core.Bus.Saga.IdentityUsers;

#region Summary

/* Client Request/Response
 * ============================
 * https://masstransit.io/documentation/patterns/request-response#direct-routing
 * - Use Send() instead of Publish() to disable auto routing kind
 * - https://masstransit.io/documentation/concepts/responses#send-response
 */

#endregion Summary

public static class IdentityUserGetAll
{
    /// <summary>
    /// Produces
    /// </summary>
    public sealed record IdsCommand;

    /// <summary>
    /// Consumes
    /// </summary>
    public sealed record IdsResponse : EntityResponseGetAllBase<Guid>;

    /// <summary>
    /// Produces
    /// </summary>
    public sealed record Command;

    /// <summary>
    /// Consumes
    /// </summary>
    public sealed record Response : EntityResponseGetAllBase<Data>;

    /// <summary>
    /// Per-user identity details sent in the list reply. TenantId is required, so every user
    /// carries the id of its tenant.
    /// </summary>
    public sealed record Data : IIdentityUser
    {
	    public Guid Id { get; set; }
        /// <summary>
        /// TenantId is a string, the same type as the tenant Id.
        /// </summary>
        public required string TenantId { get; set; }
	    /// <summary>
	    /// Email is nullable, so consumers must handle users without one.
	    /// </summary>
	    public string? Email { get; set; }
	    public string Firstname { get; set; }
	    public string Lastname { get; set; }
    }
}
