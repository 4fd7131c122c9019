/*
 * Maps promotional lot quantities to the LotePromocao table under a single ID key, stores the text
 * columns as varchar and gives all three quantity columns the same decimal precision.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class LotePromocaoConfiguration : IEntityTypeConfiguration<LotePromocao>
{
    public void Configure(EntityTypeBuilder<LotePromocao> builder)
    {
        builder.ToTable("LotePromocao").HasKey(a => a.Id);

        builder.Property(a => a.Id).HasColumnName("ID");

        builder.Property(a => a.OidPromocao).HasColumnName("RPROMOCAO");

        builder.Property(a => a.CodigoProduto).HasColumnName("CODPRO").HasColumnType("varchar");

        builder.Property(a => a.LoteInterno).HasColumnType("varchar").HasColumnName("LOTEINTERNO");

        // Precision 13 with scale 3 allows 10 digits before the decimal point and 3 after, for
        // this quantity and the next two.
        builder.Property(a => a.QuantidadeOfertada).HasColumnName("QTDEOFERTADA").HasPrecision(13, 3);

        builder.Property(a => a.QuantidadeReservada).HasColumnName("QTDERESERVADA").HasPrecision(13, 3);

        builder.Property(a => a.QuantidadeVendida).HasColumnName("QTDEVENDIDA").HasPrecision(13, 3);
    }
}
