namespace solneVik.SSO.Core.Bus.Commands;

/// <summary>
/// Defines all commands related to user management within the application.
/// </summary>
public static class IdentityUserCommand
{
    /// <summary>
    /// Command to create a new user.
    /// </summary>
    /// <param name="TenantId">The Id of the tenant the user belongs to.</param>
    /// <param name="Email">The email address of the user.</param>
    /// <param name="Firstname">Firstname of the user.</param>
    /// <param name="Lastname">Lastname of the user.</param>
    public sealed record Create(
        string TenantId,
        string Email,
        string Firstname,
        string Lastname);

    /// <summary>
    /// Command to invite a new user.
    /// </summary>
    public sealed record Invite
    {
        /// <summary>
        /// Tenant id of the invited user.
        /// </summary>
        public required string TenantId { get; init; }

        /// <summary>
        /// Email address of the invited user.
        /// </summary>
        public required string Email { get; init; }

        /// <summary>
        /// Culture of the invitation.
        /// </summary>
        public required string Culture { get; init; }
    }
}
