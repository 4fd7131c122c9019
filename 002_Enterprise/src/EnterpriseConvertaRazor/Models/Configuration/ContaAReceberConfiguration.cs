/*
 * Maps ContaAReceber onto its table using the same column renames and conversions as the
 * ContaAPagar mapping, along with its own extra columns, and links one reference to Item.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ContaAReceberConfiguration : IEntityTypeConfiguration<ContaAReceber>
    {
        public void Configure(EntityTypeBuilder<ContaAReceber> builder)
        {
            builder.ToTable("ContaAReceber");

            builder.Property(d => d.DocumentoDeOrigemAReceberOid)
                .HasColumnName("rDocDeOrigem");

            builder.Property(d => d.CodigoInterno)
                .HasColumnName("CodigoInterno")
                .HasColumnType("varchar");

            builder.Property(d => d.NumeroCotacaoPedido)
                .HasColumnName("NumeroCotacaoPedido")
                .HasColumnType("varchar");

            // TipoDeVencimentoOid and PortadorOid are plain columns here; unlike in the
            // ContaAPagar mapping, no HasOne relationship is configured for them in this class.
            builder.Property(d => d.TipoDeVencimentoOid)
                .HasColumnName("rTipoDeVencimento");

            builder.Property(d => d.PortadorOid) 
                .HasColumnName("rPortador");

            // The enum is stored as a nullable double, and any stored value with a fraction is
            // truncated when it is cast back to the enum.
            builder.Property(d => d.SituacaoProtesto)
                .HasColumnName("SituacaoProtesto")
                .HasConversion(
                    to => (double?)to,
                    from => (SituacaoProtesto?)from);

            builder.Property(d => d.SituacaoPrevisao)
                .HasColumnName("SituacaoPrevisao")
                .HasConversion(
                    to => (double?)to,
                    from => (SituacaoPrevisao?)from);

            builder.Property(d => d.CreditoAcumulado)
                .HasColumnName("CreditoAcumulado");

            builder.Property(d => d.CotacaoData)
                .HasColumnName("CotacaoData");

            builder.Property(d => d.CotacaoDaMoeda2)
                .HasColumnName("CotacaoDaMoeda2");

            builder.Property(d => d.LimiteCartorio)
                .HasColumnName("LimiteCartorio");

            builder.Property(d => d.Pagamento)
                .HasColumnName("Pagamento");

            builder.Property(d => d.Vencimento)
                .HasColumnName("Vencimento");

            // Only a stored 1 reads as true; 0 and every other integer read as false.
            builder.Property(d => d.Autorizado)
                .HasColumnName("Autorizado")
                .HasConversion(
                    v => v == true ? 1 : 0,
                    v => v == 1);

            builder.Property(d => d.BorderoReceberOid)
                .HasColumnName("rBorderoAReceber");

            // These Oid columns have no relationship configured here, so EF Core treats them as
            // ordinary values.
            builder.Property(d => d.ContaDeCobrancaOid)
                .HasColumnName("rContaDeCobranca");

            builder.Property(d => d.TipoDeCobrancaOid)
                .HasColumnName("rTipoDeCobranca");

            builder.Property(d => d.UltimaBaixaParcial)
                .HasColumnName("UltimaBaixaParcial");

            // This relationship has no IsRequired(false), so whether it is optional follows from
            // BorderoReceberOid's type: a nullable key makes it optional, and a non-nullable one
            // makes it required.
            builder.HasOne<Item>(x => x.BorderoReceber)
               .WithMany()
               .HasForeignKey(x => x.BorderoReceberOid);
        }
    }
}
