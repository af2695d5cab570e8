namespace solneVik.SSO.Core.Configuration;

/// <summary>
/// Application globally valid constants.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Static configuration values for postgres.
    /// </summary>
    public static class Postgres
    {
        /// <summary>
        /// Postgres schema name shared by the database mappings of this service.
        /// </summary>
        public const string Schema = "sso";
    }
}
