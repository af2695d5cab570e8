using System.Text.Json.Serialization;

namespace solneVik.SSO.Core.Domain.Tenants;

/// <summary>
/// Model defining a SSO tenant.
/// </summary>
public interface ITenant
{
    /// <summary>
    /// Technical Id that serves as the primary key.
    /// </summary>
    string Id { get; set; }

    /// <summary>
    /// Custom identifier for use in the application.
    /// </summary>
    string? Identifier { get; set; }

    /// <summary>
    /// Tenant display name.
    /// </summary>
    string? Name { get; set; }

    /// <summary>
    /// Tenants type.
    /// </summary>
    TenantType Type { get; set; }

    /// <summary>
    /// Tenant specific aes key to encrypt/decrypt data.
    /// </summary>
    string? AesKey { get; set; }
}

/// <summary>
/// Differentiation between SSO tenants for front-end (to access other tenants) or back-end (to
/// authenticate access to a single tenant).
/// </summary>
public enum TenantType
{
    /// <summary>
    /// BackOffice tenants are restricted to access their own backend.
    /// </summary>
    BackOffice,

    /// <summary>
    /// FrontOffice tenants can access all backend tenants.
    /// </summary>
    FrontOffice
}
