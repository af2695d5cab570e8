// Stand-in for the maker's internal dalrimex.Core package, which no registry serves.
using Npgsql.NameTranslation;

namespace dalrimex.Core.Extensions.Persistence;

public static class StringExtensions
{
    private static readonly NpgsqlSnakeCaseNameTranslator Translator = new();

    /// <summary>
    /// Turns each dotted part into snake_case: "sso.TenantType" gives "sso.tenant_type".
    /// </summary>
    public static string ToSnakeCase(this string name)
        => string.Join('.', name.Split('.').Select(Translator.TranslateTypeName));
}
