/*
 * Maps LancamentoRecebimentoDocumentoAPrazo onto the LanPrazoCxa table, renaming each property to
 * its column. It also links every entry to one ContaAReceber through OidContaReceber.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LancamentoRecebimentoDocumentoAPrazoConfiguration : IEntityTypeConfiguration<LancamentoRecebimentoDocumentoAPrazo>
    {
        public void Configure(EntityTypeBuilder<LancamentoRecebimentoDocumentoAPrazo> builder)
        {
            builder
                .ToTable("LanPrazoCxa")
                .HasKey(a => a.Id);

            builder
                .Property(a => a.Id)
                .HasColumnName("IdLanPrazo");

            builder
                .Property(a => a.DataLancamento)
                .HasColumnName("DataLanc");

            builder
                .Property(a => a.OidDocumento)
                .HasColumnName("Documen");

            builder
                .Property(a => a.Filial)
                .HasColumnName("Filial");

            builder
                .Property(a => a.Historico)
                .HasColumnName("Hist");

            // OidCaixa is stored in the LocalPorta column, whose name differs from the property's.
            builder
                .Property(a => a.OidCaixa)
                .HasColumnName("LocalPorta");

            builder
                .Property(a => a.OidContaReceber)
                .HasColumnName("RContaAReceber");

            builder
                .Property(a => a.Tpo)
                .HasColumnName("Tpo");

            builder
                .Property(a => a.ValorLancamento)
                .HasColumnName("ValLanc");

            // The relationship has no collection on the ContaAReceber side. Its foreign key,
            // stored in RContaAReceber, points at that entity's primary key, and including
            // ContaAReceber in a query joins through it.
            builder
                .HasOne(p => p.ContaAReceber)
                .WithMany()
                .HasForeignKey(p => p.OidContaReceber);
        }
    }
}
