/*
 * Maps the exclusivity control entity to the upper-case table CONTROLEEXCLUSIVIDADE and binds each
 * property to its existing column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleExclusividadeConfiguration : IEntityTypeConfiguration<ControleExclusividade>
    {
        public void Configure(EntityTypeBuilder<ControleExclusividade> builder)
        {
            // The key is composite, so one OidTabela can appear under different tables: Oid 10
            // under two different NomeTabela values gives two distinct rows. A second row for the
            // same pair is refused.
            builder.ToTable("CONTROLEEXCLUSIVIDADE")
                .HasKey(c => new { c.OidTabela, c.NomeTabela });

            builder.Property(c => c.OidTabela).HasColumnName("OIDTABELA");
            builder.Property(c => c.NomeTabela).HasColumnName("NOMETABELA");
            builder.Property(c => c.Documento).HasColumnName("DOCUMENTO");
            // The column names rSessaoAplicativo and rUSUARIO differ from the property names, so
            // these mappings must stay in place for reads and writes to reach the right columns.
            builder.Property(c => c.OidSessaoAplicativo).HasColumnName("rSessaoAplicativo");
            builder.Property(c => c.OidUsuario).HasColumnName("rUSUARIO");
            builder.Property(c => c.NomeEstacao).HasColumnName("NOMEESTACAO");
            builder.Property(c => c.DataInicio).HasColumnName("DTINICIO");
        }
    }
}
