/*
 * Maps ComplementoNotaFiscalSaida onto the ComplementoNFSaida table, keyed by NumeroOrdem in
 * numord. Configure sets each property's column name and, where needed, its type, precision,
 * length, default or conversion. The nullable FinalidadeNFe and FlagCriacao values are written as
 * decimals through int and read back the same way, and null is kept as null.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComplementoNotaFiscalSaidaConfiguration : IEntityTypeConfiguration<ComplementoNotaFiscalSaida>
    {
        public void Configure(EntityTypeBuilder<ComplementoNotaFiscalSaida> builder)
        {
            builder.ToTable("ComplementoNFSaida")
                .HasKey(n => n.NumeroOrdem);

            builder.Property(n => n.NumeroOrdem)
                .HasColumnName("numord");
            builder.Property(n => n.ChaveDeAcessoNFe)
                .HasColumnName("CHAVEDEACESSONFE")
                .HasColumnType("varchar");
            builder.Property(n => n.DataEmissao)
                .HasColumnName("DtEmis");
            builder.Property(n => n.ReciboNFe)
                .HasColumnName("ReciboNFe");
            builder.Property(n => n.SituacaoNFe)
                .HasColumnName("SituacaoNfe")
                .HasColumnType("varchar");
            builder.Property(n => n.EnviadoMensagem)
                .HasColumnName("EnviadoMensagem");
            builder.Property(n => n.DataHoraConfirmacaoNotaCustoMedio)
                .HasColumnName("DATAHORA_CUSTO");
            // Precision 1 with scale 0 holds a single whole digit, so only values from -9 to 9
            // fit.
            builder.Property(n => n.PreDanfe)
                .HasColumnName("PreDanfe")
                .HasPrecision(1, 0);
            builder.Property(n => n.FinalidadeNFe)
                .HasColumnName("FinNFe")
                .HasConversion<decimal?>(
                    to => (decimal?)(to.HasValue ? (decimal?)(int?)to : null),
                    from => from.HasValue ? (FinalidadeNFe?)(int)from : null);
            // Limited to 254 non-Unicode characters, which also sets the column size when the
            // schema is generated.
            builder.Property(n => n.Observacao)
                .HasColumnName("Observacao")
                .HasMaxLength(254)
                .IsUnicode(false);
            // The column holds up to 17 integer digits and no fraction. A value left at decimal
            // zero is left out of the insert, and the database default of zero fills it.
            builder.Property(n => n.NumeroProtocolo)
                .HasColumnName("NumeroProtocolo")
                .HasPrecision(17, 0)
                .HasDefaultValue(decimal.Zero);
            // A stored 3 reads back as (FlagCriacaoNotaFiscal)3. The decimal-to-int cast drops any
            // fractional part before the enum cast.
            builder.Property(n => n.FlagCriacao)
                .HasColumnName("FlagCriacao")
                .HasConversion<decimal?>(
                    to => (decimal?)(to.HasValue ? (decimal?)(int?)to : null),
                    from => from.HasValue ? (FlagCriacaoNotaFiscal?)(int)from : null);
            builder.Property(n => n.Itinerario)
                .HasColumnName("Itinerario")
                .HasDefaultValue(0);
            builder.Property(n => n.TipoNotaFiscalDebito)
                .HasColumnName("tpNFDebito")
                .HasMaxLength(2)
                .IsUnicode(false);
            // The default equals the byte default of 0, so an unset value is left out of the
            // insert and the database writes 0 itself.
            builder.Property(n => n.FlagPisCofins)
                .HasColumnName("FlagPisCofins")
                .HasColumnType("numeric(1, 0)")
                .HasDefaultValue((byte)0);
        }
    }
}
