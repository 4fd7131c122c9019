/*
 * Maps Representante for EF Core. Configure sets the table, the string key and three varchar
 * columns, plus the OID integer column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da classe <see cref="Models.Representante"/> (REPRESECAD; chave CODREP, como nos relatórios de compras).
    /// </summary>
    public class RepresentanteConfiguration : IEntityTypeConfiguration<Representante>
    {
        public void Configure(EntityTypeBuilder<Representante> builder)
        {
            // Codigo, not Oid, is the key, so EF tracks and finds rows by CODREP; two entities
            // with the same Codigo conflict in one context.
            builder.ToTable("REPRESECAD")
                .HasKey(d => d.Codigo);
            builder.Property(d => d.Codigo).HasColumnName("CODREP").HasColumnType("varchar");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(d => d.Cgc).HasColumnName("CGC").HasColumnType("varchar");
            builder.Property(d => d.Oid).HasColumnName("OID");
        }
    }
}
