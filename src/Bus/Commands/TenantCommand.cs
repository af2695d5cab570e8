namespace solneVik.SSO.Core.Bus.Commands;

/// <summary>
/// Defines all commands related to tenant management within the application.
/// </summary>
public static class TenantCommand
{
    /// <summary>
    /// Command to create a new tenant.
    /// </summary>
    /// <param name="Id">Custom Id of the tenant.</param>
    /// <param name="Identifier">Identifier for the tenant.</param>
    /// <param name="Name">Display Name for the tenant.</param>
    public sealed record Create(
        string Id,
        string Identifier,
        string Name);
}
