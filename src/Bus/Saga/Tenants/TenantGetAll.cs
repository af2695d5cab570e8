using MassTransit;
using solneVik.SSO.Core.Domain.Tenants;
using dalrimex.Bus.Saga;

namespace solneVik.SSO.Core.Bus.Saga.Tenants;

#region Summary

/* Client Request/Response
 * ============================
 * https://masstransit.io/documentation/patterns/request-response#direct-routing
 * - Use Send() instead of Publish() to disable auto routing kind
 * - https://masstransit.io/documentation/concepts/responses#send-response
 */

#endregion Summary

public static class TenantGetAll
{
    /// <summary>
    /// Produces
    /// </summary>
    public sealed record IdsCommand;

    /// <summary>
    /// Consumes
    /// </summary>
    public sealed record IdsResponse : EntityResponseGetAllBase<string>;

    /// <summary>
    /// Produces
    /// </summary>
    public sealed record Command;

    /// <summary>
    /// Consumes
    /// </summary>
    public sealed record Response : EntityResponseGetAllBase<Data>;

    /// <summary>
    /// Per-tenant settings sent in the list reply. Its only required member is AesKey, so an object
    /// initializer must set it. The other members may be left unset. Since these are records, two
    /// Data values compare equal when every field matches.
    /// </summary>
    public sealed record Data : ITenant
    {
        public string Id { get; set; }
        public string Identifier { get; set; }
        public string? Name { get; set; }
	    public TenantType Type { get; set; }
        /// <summary>
        /// Required, so creating a Data without an AesKey does not compile.
        /// </summary>
        public required string AesKey { get; set; }
	    /// <summary>
	    /// Both registration bounds are nullable, so either end of the window may be open.
	    /// </summary>
	    public DateTime? RegistrationStart { get; set; }
	    public DateTime? RegistrationEnd { get; set; }
	    public bool IsInvitationOnly { get; set; }
    }
}
