using solneVik.SSO.Core.Configuration;
using solneVik.SSO.Core.Domain.IdentityUsers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace solneVik.SSO.Core.Persistence;

/// <summary>
/// Derive from this per consuming project so its user entity shares the sso.IdentityUser table.
/// </summary>
public abstract class IdentityUserConfiguration<TIdentityUser> : IEntityTypeConfiguration<TIdentityUser>
where TIdentityUser : class, IIdentityUser
{
    private struct Table
    {
        public const string Schema = Constants.Postgres.Schema;
        public const string Name = "IdentityUser";
    }
    
    private struct Columns
    {
        public const string Id = "Id";
        public const string TenantId = "TenantId";
        public const string Email = "Email";
    }
    /// <summary>
    /// Overrides can change the table and still call ConfigureEntity to keep the key and column
    /// mapping.
    /// </summary>
    public virtual void Configure(EntityTypeBuilder<TIdentityUser> builder)
    {
        builder.ToTable(Table.Name, Table.Schema);
        ConfigureEntity(builder);
    }

    /// <summary>
    /// Id and TenantId are required. Email has no IsRequired, so its nullability follows the
    /// property type.
    /// </summary>
    protected void ConfigureEntity(EntityTypeBuilder<TIdentityUser> builder)
    {
        //Scenario of this package is as an Ext package of SSO. Other business API/DAL projects using this ext
        //can configure their entities to be in SSO seamlessly, by tenants.
        builder.HasKey(t => t.Id);

        builder.Property(t => t.Id)
            .HasColumnName(Columns.Id)
            .IsRequired();
        builder.Property(t => t.TenantId)
            .HasColumnName(Columns.TenantId)
            .IsRequired();

        builder.Property(t => t.Email)
            .HasColumnName(Columns.Email);
                }
}
