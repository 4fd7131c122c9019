/*
 * Maps Composicao onto the COMPOSICAO table keyed by Oid and renames each property to its column.
 * It links each record to a Pesquisa and a TipoPesquisa through the OidPesquisa and
 * OidTipoPesquisa foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComposicaoConfiguration : IEntityTypeConfiguration<Composicao>
    {
        public void Configure(EntityTypeBuilder<Composicao> builder)
        {
            builder.ToTable("COMPOSICAO")
                .HasKey(a => a.Oid);
            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(a => a.OidPesquisa).HasColumnName("RPESQUISA");
            builder.Property(a => a.OidTipoPesquisa).HasColumnName("RTIPOPESQUISA");
            builder.Property(a => a.OidDetalheOrdem).HasColumnName("RDETALHEORDEM");
            builder.Property(a => a.OidFornecedorColeta).HasColumnName("RFORNECEDORCOLETA");
            builder.Property(a => a.OidTipoCalculo).HasColumnName("RCALCULO");
            builder.Property(a => a.NumeroOrdem).HasColumnName("TWNUMORD");
            builder.Property(a => a.Item).HasColumnName("TWITEM");
            builder.Property(a => a.NumeroPedido).HasColumnName("TWNUMPED");
            builder.Property(a => a.CodigoProduto).HasColumnName("TWCODPRO");
            // Precision 18 with scale 7 leaves 11 digits before the point and 7 after it, e.g.
            // 12345678901.1234567.
            builder.Property(a => a.Valor).HasColumnName("VALOR").HasPrecision(18, 7);
            // WithMany() without an argument means Pesquisa has no collection pointing back to
            // Composicao, so the relationship can only be navigated from this side.
            builder.HasOne(e => e.Pesquisa)
                .WithMany()
                .HasForeignKey(e => e.OidPesquisa);
            builder.HasOne(e => e.TipoPesquisa)
                .WithMany()
                .HasForeignKey(e => e.OidTipoPesquisa);
        }
    }
}
