/*
 * Maps ContaAPagar onto its table and renames its columns. It converts two nullable enums to
 * numbers and one flag to an integer, and links five optional references to Item. No key is
 * configured in this class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ContaAPagarConfiguration : IEntityTypeConfiguration<ContaAPagar>
    {
        public void Configure(EntityTypeBuilder<ContaAPagar> builder)
        {
            builder.ToTable("ContaAPagar");

            // The Oid properties map to columns with an r prefix, and several of them serve as
            // foreign keys in the HasOne calls below.
            builder.Property(d => d.DocumentoDeOrigemAPagarOid)
                .HasColumnName("rDocDeOrigem");
                
            builder.Property(d => d.CodigoInterno)
                .HasColumnName("CodigoInterno")
                .HasColumnType("varchar");

            builder.Property(d => d.GrupoDeBorderoOid)
                .HasColumnName("rGrupoDeBordero");
            builder.Property(d => d.TipoDeVencimentoOid)
                .HasColumnName("rTipoDeVencimento");

            builder.Property(d => d.PortadorOid)
                .HasColumnName("rPortador");

            // The nullable enum is stored as a nullable double. A member with underlying value 2
            // is written as 2.0 and cast back to that member on reading, while a stored value with
            // a fraction is truncated by the cast.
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

            // Autorizado is stored as an integer: true writes 1 and false writes 0. On reading,
            // only 1 gives true, so a stored 2 or -1 reads back as false.
            builder.Property(d => d.Autorizado)
                .HasColumnName("Autorizado")
                .HasConversion(
                    v => v == true ? 1 : 0,
                    v => v == 1);

            builder.Property(d => d.ValorBase)
                .HasColumnName("ValorBase");

            builder.Property(d => d.FavorecidoOid)
                .HasColumnName("rFavorecido");

            // WithMany() declares no collection on Item, so Item needs no navigation back to
            // ContaAPagar. IsRequired(false) lets the foreign key be null, which leaves the
            // reference empty.
            builder.HasOne<Item>(x => x.GrupoDeBordero)
               .WithMany()
               .HasForeignKey(x => x.GrupoDeBorderoOid)
               .IsRequired(false);

            builder.HasOne<Item>(x => x.TipoDeVencimento)
               .WithMany()
               .HasForeignKey(x => x.TipoDeVencimentoOid)
               .IsRequired(false);

            builder.HasOne<Item>(x => x.Portador)
               .WithMany()
               .HasForeignKey(x => x.PortadorOid)
               .IsRequired(false);

            builder.HasOne<Item>(x => x.Favorecido)
               .WithMany()
               .HasForeignKey(x => x.FavorecidoOid)
               .IsRequired(false);

            // FormaDePagarOid has no Property call above, so its column name follows EF Core
            // conventions instead of an explicit mapping.
            builder.HasOne<Item>(x => x.FormaDePagar)
               .WithMany()
               .HasForeignKey(x => x.FormaDePagarOid)
               .IsRequired(false);

        }
    }
}
