/*
 * Maps the shipping record of an invoice onto the ExpedicCad table, which uses short lowercase
 * column names. The key is the invoice order number rather than a separate ID, so there is at most
 * one shipping row per invoice order. Most text columns are fixed-length and non-Unicode, with
 * exact widths of 1, 2, 3, 10 and 13 characters. Only the columns marked IsRequired are treated as
 * mandatory.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ExpedicaoConfiguration : IEntityTypeConfiguration<Expedicao>
    {
        public void Configure(EntityTypeBuilder<Expedicao> builder)
        {
            // NumeroOrdemNota is the primary key, so a second row with the same invoice order
            // number is rejected.
            builder.ToTable("ExpedicCad")
                .HasKey(a => a.NumeroOrdemNota);

            builder.Property(a => a.NumeroOrdemNota)
                .HasColumnName("nordnota");

            builder.Property(a => a.NumeroOrdemVenda)
                .HasColumnName("nordven");

            // TipoEntrega, like FlagNotaEmitida below, is a required one-character code.
            builder.Property(a => a.TipoEntrega)
                .HasColumnName("tipoentr")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(1)
                .IsUnicode(false);

            builder.Property(a => a.DataEntrega)
                .HasColumnName("dataentr");

            // Same one-character shape as TipoEntrega, but not marked required here.
            builder.Property(a => a.TipoHistorico)
                .HasColumnName("tipohist")
                .IsFixedLength()
                .HasMaxLength(1)
                .IsUnicode(false);

            builder.Property(a => a.CodigoFilial)
                .HasColumnName("filial")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(2)
                .IsUnicode(false);

            // Invoice number and series are fixed at 13 and 3 characters; shorter values are
            // stored padded to that width.
            builder.Property(a => a.NumeroNota)
                .HasColumnName("numnota")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(13)
                .IsUnicode(false);

            builder.Property(a => a.Serie)
                .HasColumnName("serie")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(3)
                .IsUnicode(false);

            builder.Property(a => a.NumeroOrdemFrete)
                .HasColumnName("numfrete")
                .IsFixedLength()
                .HasMaxLength(10)
                .IsUnicode(false);

            builder.Property(a => a.FlagNotaEmitida)
                .HasColumnName("flagemit")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(1)
                .IsUnicode(false);

            // Neighbourhood and city are variable-length, unlike the fixed-width codes above.
            builder.Property(a => a.BairroEntrega)
                .HasColumnName("baientr")
                .HasMaxLength(254)
                .IsUnicode(false);

            builder.Property(a => a.CidadeEntrega)
                .HasColumnName("cidentr")
                .HasMaxLength(254)
                .IsUnicode(false);

            builder.Property(a => a.ValorFrete)
                .HasColumnName("valorfrete")
                .HasColumnType("decimal(15, 2)");

            // This column is required and has a database default: when a new row's NumeroCarga is
            // null, EF Core leaves it out of the INSERT and the default fills it, instead of
            // sending NULL into a required column.
            builder.Property(a => a.NumeroCarga)
                .HasColumnName("NumCarga")
                .IsFixedLength()
                .IsRequired()
                .HasMaxLength(1)
                .IsUnicode(false)
                .HasDefaultValue("");

            // No type or length is set, so the column type follows the provider's default for the
            // property's CLR type.
            builder.Property(a => a.ConferiuSerial)
               .HasColumnName("ConferiuSerial");
        }
    }
}
