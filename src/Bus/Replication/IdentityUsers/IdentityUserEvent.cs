/*
 * Defines the messages that replicate identity users. Created and Updated carry the same
 * IIdentityUser fields, and Deleted carries only the Guid Id.
 */
using System;
using solneVik.SSO.Core.Domain.IdentityUsers;

namespace solneVik.SSO.Core.Bus.Replication.IdentityUsers;

public static class IdentityUserEvent
{
    public record Created : IIdentityUser
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Because this is required, any object initializer that builds the message must set
        /// TenantId. The other fields may stay null.
        /// </summary>
        public required string TenantId { get; set; }
        public string? Email { get; set; }
        public string? Firstname { get; set; }
        public string? Lastname { get; set; }
    }

    public record Updated : IIdentityUser
    {
        public Guid Id { get; set; }
        public required string TenantId { get; set; }
        public string? Email { get; set; }
        public string? Firstname { get; set; }
        public string? Lastname { get; set; }
    }

    public record Deleted
    {
        public Guid Id { get; set; }
    }
}
