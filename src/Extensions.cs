/*
 * Maps the TenantType enum to a Postgres enum type under a configurable schema, which defaults to
 * the SSO schema. One mapping is for the Npgsql data source and one is for EF Core options.
 */
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using dalrimex.Core.Extensions.Persistence;
using solneVik.SSO.Core.Configuration;
using solneVik.SSO.Core.Domain.Tenants;

namespace solneVik.SSO.Core;

public static class Extensions
{
    public static void RegisterSSOEnums(this NpgsqlDataSourceBuilder builder, string schema = Constants.Postgres.Schema)
    {
        // Here schema and type name are joined into one snake-cased qualified name.
        builder.MapEnum<TenantType>($"{schema}.{nameof(TenantType)}".ToSnakeCase());
    }

    public static void MapSSOEnums(this NpgsqlDbContextOptionsBuilder builder, string schema = Constants.Postgres.Schema)
    {
        // Name and schema are passed separately, so both mappings meet only if both calls use the
        // same schema.
        builder.MapEnum<TenantType>(nameof(TenantType).ToSnakeCase(), schema);
    }
}
