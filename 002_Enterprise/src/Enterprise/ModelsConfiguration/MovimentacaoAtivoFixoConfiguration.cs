/*
 * Maps the fixed-asset movement entity onto the MOVIMENATF table, column by column, for Entity
 * Framework Core. It sets database defaults for the reference columns and the text columns. It
 * fixes the width and precision of the code and amount columns. It links each movement to its ICMS
 * credit control record through CiapOid.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class MovimentacaoAtivoFixoConfiguration : IEntityTypeConfiguration<MovimentacaoAtivoFixo>
    {
        public void Configure(EntityTypeBuilder<MovimentacaoAtivoFixo> builder)
        {
            builder.ToTable("MOVIMENATF");

            builder.HasKey(p => p.Id);

            // HasDefaultValue makes EF Core leave this column out of an INSERT when the property
            // still holds its CLR default, so the database fills in 7. For example, a new row
            // whose PlanoContaOid is left unset is stored with 7. The same holds for Numconta,
            // Planoger, Ccusto and RMOVIMENTOCONTABIL.
            builder.Property(p => p.PlanoContaOid).HasColumnName("Planocta").HasDefaultValue(7);

            builder.Property(p => p.NumeroContaOid).HasColumnName("Numconta").HasDefaultValue(7);

            // A fixed-length, non-Unicode column stores shorter codes padded out to the full 15
            // characters, so a value read back may differ from the one written.
            builder.Property(p => p.CodigoPatrimonio).HasColumnName("Codpatri").HasMaxLength(15).IsUnicode(false).IsFixedLength(true);

            builder.Property(p => p.CodigoOperacao).HasColumnName("Codopera").HasMaxLength(2).IsUnicode(false).IsFixedLength(true);

            builder.Property(p => p.DataLancamento).HasColumnName("Datalanc").HasColumnType("datetime");

            builder.Property(p => p.PlanoGerencialOid).HasColumnName("Planoger").HasDefaultValue(7);

            builder.Property(p => p.CentroCustoOid).HasColumnName("Ccusto").HasDefaultValue(7);

            builder.Property(p => p.TipoLancamento).HasColumnName("Tipolanc").HasMaxLength(1).IsUnicode(false).IsFixedLength(true);

            builder.Property(p => p.NumeroDocumento).HasColumnName("Nrodocum").HasMaxLength(8).IsUnicode(false).IsFixedLength(true);

            builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");

            // numeric(17, 4) keeps 13 digits before the decimal point and 4 after, so the largest
            // amount is 9999999999999.9999.
            builder.Property(p => p.ValorLancamento1).HasColumnName("Vallanc1").HasColumnType("numeric(17, 4)");

            builder.Property(p => p.ValorLancamento2).HasColumnName("Vallanc2").HasColumnType("numeric(17, 4)");

            builder.Property(p => p.ValorLancamento3).HasColumnName("Vallanc3").HasColumnType("numeric(17, 4)");

            builder.Property(p => p.ValorLancamento4).HasColumnName("Vallanc4").HasColumnType("numeric(17, 4)");

            builder.Property(p => p.ValorLancamento5).HasColumnName("Vallanc5").HasColumnType("numeric(17, 4)");

            builder.Property(p => p.CodigoFilial).HasColumnName("Filial").HasMaxLength(2).IsUnicode(false).IsFixedLength(true);

            // An unset Historico is stored as an empty string rather than NULL.
            builder.Property(p => p.Historico).HasColumnName("Historico").HasMaxLength(254).IsUnicode(false).HasDefaultValue("");

            builder.Property(p => p.ControlePatrimonio).HasColumnName("controlepatrimonio");

            // TipoBaixa is required, and its empty-string default lets an insert succeed when no
            // write-off type was set.
            builder.Property(p => p.TipoBaixa).HasColumnName("TipoBaixa").IsRequired(true).HasMaxLength(2).IsUnicode(false).HasDefaultValue("")
                .IsFixedLength(true);

            builder.Property(p => p.MovimentoContabilOid).HasColumnName("RMOVIMENTOCONTABIL").HasDefaultValue(7);

            // The key is generated by the database on insert, so new entities leave Id unset.
            builder.Property(p => p.Id).HasColumnName("ID").ValueGeneratedOnAdd();

            // When CiapOid is left unset, the insert takes the database default of 0, and the
            // relationship below then points at that value.
            builder.Property(p => p.CiapOid).HasColumnName("OIDCIAP").HasDefaultValue(0);

            // The relationship has no inverse collection, so the credit control entity does not
            // list its movements.
            builder.HasOne(p => p.ControleCreditoIcmsAtivoPermanente)
              .WithMany()
              .HasForeignKey(p => p.CiapOid);

        }
    }
}
