/*
 * Base EF Core mapping for tenant entities. Configure places the entity in the Tenant table of the
 * shared Postgres schema and then calls ConfigureEntity for the key and columns. The class is
 * abstract and generic, so each consuming project supplies its own concrete tenant type.
 */
using solneVik.SSO.Core.Configuration;
using solneVik.SSO.Core.Domain.Tenants;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace solneVik.SSO.Core.Persistence;

public abstract class TenantConfiguration<TTenant> : IEntityTypeConfiguration<TTenant>
    where TTenant : class, ITenant
{
    private struct Table
    {
        public const string Schema = Constants.Postgres.Schema;
        public const string Name = "Tenant";
    }
    
    private struct Columns
    {
        public const string Id = "Id";
        public const string Identifier = "Identifier";
        public const string Name = "Name";
        public const string Type = "Type";
        public const string AesKey = "AesKey";
    }
    /// <summary>
    /// An override that skips ConfigureEntity leaves the key and column names unset.
    /// </summary>
    public virtual void Configure(EntityTypeBuilder<TTenant> builder)
    {
        builder.ToTable(Table.Name, Table.Schema);
        ConfigureEntity(builder);
    }

    protected void ConfigureEntity(EntityTypeBuilder<TTenant> builder)
    {
        // Id is the primary key, and every column below is named explicitly rather than by
        // convention.
        builder.HasKey(t => t.Id);
        builder.Property(t => t.Id)
            .HasColumnName(Columns.Id)
            .IsRequired();
        builder.Property(t => t.Identifier)
            .HasColumnName(Columns.Identifier)
            .IsRequired();
        builder.Property(t => t.Name)
            .HasColumnName(Columns.Name)
            .IsRequired();
        // Type is the TenantType enum registered with Postgres in Extensions.
        builder.Property(t => t.Type)
            .HasColumnName(Columns.Type)
            .IsRequired();
        // All five mapped columns are required, AesKey included.
        builder.Property(t => t.AesKey)
            .HasColumnName(Columns.AesKey)
            .IsRequired();
    }
}
