/*
 * Maps Empresa to EMPRESACAD with OID as key and Codigo and Nome stored as varchar, a flat lookup
 * with no relationships configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class EmpresaConfiguration : IEntityTypeConfiguration<Empresa>
    {
        public void Configure(EntityTypeBuilder<Empresa> builder)
        {
            builder.ToTable("EMPRESACAD").HasKey(f => f.Oid);

            builder.Property(f => f.Oid).HasColumnName("OID");
            builder.Property(f => f.Codigo).HasColumnName("CODIGO").HasColumnType("varchar");
            builder.Property(f => f.Nome).HasColumnName("NOME").HasColumnType("varchar");
        }
    }
}
