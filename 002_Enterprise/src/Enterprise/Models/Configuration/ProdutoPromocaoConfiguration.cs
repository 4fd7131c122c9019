/*
 * Maps the ProdutoPromocao entity onto the PRODUTOPROMOCAO table for Entity Framework Core, keyed
 * by Oid. It binds each property to its column and fixes the decimal precision of prices,
 * quantities and the wholesale discount percentage. PermiteDesconto is stored as an integer flag.
 * Each row is linked to its LotesPromocao through a composite alternate key rather than through
 * Oid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ProdutoPromocaoConfiguration : IEntityTypeConfiguration<ProdutoPromocao>
{
    public void Configure(EntityTypeBuilder<ProdutoPromocao> builder)
    {
        builder.ToTable("PRODUTOPROMOCAO")
            .HasKey(i => i.Oid);

        builder.Property(i => i.Oid).HasColumnName("OID");
        builder.Property(i => i.OidPromocao).HasColumnName("RPROMOCAO");
        builder.Property(i => i.CodigoExterno1).HasColumnName("CODIGOEXTERNO1");
        builder.Property(i => i.CodigoExterno2).HasColumnName("CODIGOEXTERNO2");
        // Precision 18 with scale 2 leaves 16 digits before the point and 2 after, so a price such
        // as 1234.56 fits exactly.
        builder.Property(i => i.Preco).HasColumnName("PRECO").HasPrecision(18, 2);
        builder.Property(i => i.Desconto).HasColumnName("DESCONTO");
        builder.Property(i => i.Preco2).HasColumnName("PRECO2");
        builder.Property(i => i.EmiteNF).HasColumnName("EMITENF");
        builder.Property(i => i.Observacao).HasColumnName("OBSERVACAO");
        builder.Property(i => i.AreaVenda).HasColumnName("AREAVEND");
        // Precision 13 with scale 3 allows 10 integer digits and 3 decimals, for example 25.125
        // units.
        builder.Property(i => i.QuantidadeOfertada).HasColumnName("QTDEOFERTADA").HasPrecision(13, 3);
        builder.Property(i => i.QuantidadeReservada).HasColumnName("QTDERESERVADA").HasPrecision(13, 3);
        builder.Property(i => i.QuantidadeVendida).HasColumnName("QTDEVENDIDA").HasPrecision(13, 3);
        builder.Property(i => i.QuantidadeAtacado).HasColumnName("QtdeAtacado").HasPrecision(13, 3);
        builder.Property(i => i.PrecoAtacado).HasColumnName("PrecoAtacado").HasPrecision(18, 2);

        // No precision is given here, so the provider's default decimal mapping applies to this
        // column.
        builder.Property<decimal>(i => i.PercentualDesconto).HasColumnName("PERCDESCONTO");
        // Precision 8 with scale 5 leaves 3 integer digits, so 100.00000 or 12.34567 fits.
        builder.Property(i => i.PercDescAtacado).HasColumnName("PercDescAtacado").HasPrecision(8, 5);
        // true is written as 1 and false as 0. On read any nonzero value, such as 2, becomes true
        // and is written back as 1 on the next save.
        builder.Property(d => d.PermiteDesconto).HasColumnName("PERMITEDESCONTO")
            .HasConversion<int>(
                writeValue => writeValue == true ? 1 : 0,
                readValue => readValue != 0
            );

        // The pair CodigoExterno1, OidPromocao becomes an alternate key, so EF Core requires it to
        // be unique across ProdutoPromocao rows. The foreign key properties match that pair in
        // order. WithOne() takes no argument, so the lot type gets no navigation back to the
        // product.
        builder.HasMany(c => c.LotesPromocao)
            .WithOne()
            .HasPrincipalKey(c => new 
                {
                    c.CodigoExterno1, 
                    c.OidPromocao
                })
            .HasForeignKey(c => new
            {
                c.CodigoProduto, 
                c.OidPromocao
            });
    }
}
