using MassTransit;

namespace solneVik.SSO.Core.Bus.Commands;

/// <summary>
/// Defines all commands related to client management within the application.
/// </summary>
public static class ClientCommand
{
    /// <summary>
    /// Command to add Uris to the client.
    /// </summary>
    /// <param name="Name">The name of the client to add the Uris to.</param>
    /// <param name="CorsOrigin">The CORS origin URI to be added.</param>
    /// <param name="RedirectUri">The redirect URI to be added after login.</param>
    /// <param name="PostLogoutRedirectUri">The URI to be added after logout.</param>
    public sealed record AddUris(string Name, string CorsOrigin, string RedirectUri, string PostLogoutRedirectUri);
}
