/*
 * Maps DadosCobrancaNFE onto the DadosCobrancaNFE table for EF Core. A row is keyed by order
 * number plus NDup and holds that entry's original, discount and net amounts, due date, a print
 * label and a one-digit flag.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class DadosCobrancaNFEConfiguration : IEntityTypeConfiguration<DadosCobrancaNFE>
    {
        public void Configure(EntityTypeBuilder<DadosCobrancaNFE> builder)
        {
            builder.ToTable("DadosCobrancaNFE")
                .HasKey(d => new { d.NumeroOrdem, d.NDup });

            // EF Core never generates values for either key part. The caller must set both
            // NumeroOrdem and NDup before inserting.
            builder.Property(d => d.NumeroOrdem)
                .HasColumnName("NUMORD")
                .ValueGeneratedNever();

            // char(60) is fixed-length, so shorter values are stored padded with spaces and can
            // come back with trailing blanks.
            builder.Property(d => d.NDup)
                .HasColumnName("NDUP")
                .HasColumnType("char(60)")
                .IsUnicode(false)
                .ValueGeneratedNever();

            // numeric(15, 2) allows 13 integer digits and exactly two decimals, for currency
            // amounts such as 1234.50.
            builder.Property(d => d.ValorOriginal)
                .HasColumnName("VORIG")
                .HasColumnType("numeric(15, 2)");

            builder.Property(d => d.ValorDesconto)
                .HasColumnName("VDESC")
                .HasColumnType("numeric(15, 2)");

            builder.Property(d => d.ValorLiquido)
                .HasColumnName("VLIQ")
                .HasColumnType("numeric(15, 2)");

            builder.Property(d => d.Vencimento)
                .HasColumnName("DVENC")
                .HasColumnType("datetime");

            builder.Property(d => d.NDupDanfe)
                .HasColumnName("NDUPDANFE")
                .HasColumnType("char(60)")
                .IsUnicode(false);

            // numeric(1, 0) holds one digit with no decimals, so values range from -9 to 9.
            builder.Property(d => d.BloqueiaImpFatDup)
                .HasColumnName("BLOQUEIAIMPFATDUP")
                .HasColumnType("numeric(1, 0)");
        }
    }
}
