/*
 * Maps the FilaNFe entity to its table for EF Core. It sets the column names, the fixed-width
 * non-Unicode code columns, and the database defaults that EF relies on when inserting.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class FilaNFeConfiguration : IEntityTypeConfiguration<FilaNFe>
    {
        public void Configure(EntityTypeBuilder<FilaNFe> builder)
        {
            builder.ToTable("FilaNFe")
                .HasKey(e => e.NumeroOrdem);

            builder.Property(e => e.NumeroOrdem)
                .HasColumnName("NumOrd");

            builder.Property(e => e.DataHoraEnvio)
                .HasColumnName("DataHoraEnvio");

            builder.Property(e => e.DataProcessamentoNFe)
                .HasColumnName("DataProcessamentoNFe");

            // HasMaxLength(2), IsFixedLength and IsUnicode(false) together give a char(2) column
            // on SQL Server, so a one-character value comes back padded with a trailing space.
            builder.Property(e => e.CodigoFilial)
                .HasColumnName("Filial")
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength(true);

            // With HasDefaultValue, EF leaves this column out of an INSERT while the property is
            // null, so the database fills in the single space; a value that is set is sent as is.
            builder.Property(e => e.SituacaoAnterior)
                .HasColumnName("SitAnterior")
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasDefaultValue(" ");

            builder.Property(e => e.SituacaoNFe)
                .HasColumnName("SituacaoNFe")
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasDefaultValue(" ");

            // Precision 4, scale 0 allows whole numbers up to 9999; because 0 is also the CLR
            // default, a zero is left to the database default rather than sent.
            builder.Property(e => e.TempoMedioEstimado)
                .HasColumnName("TempoMedioEstimado")
                .HasPrecision(4, 0)
                .HasDefaultValue(0M);

            builder.Property(e => e.TipoNFe)
                .HasColumnName("TipoNFe")
                .HasMaxLength(1)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasDefaultValue(string.Empty);
        }
    }
}
