/*
 * Maps physical stock counts onto the InventaEst table, keyed so that a product is counted once
 * per branch, lot, deposit and date. Text columns are typed as varchar and the counted quantity
 * has a fixed precision.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ContagemFisicaConfiguration : IEntityTypeConfiguration<ContagemFisica>
    {
        public void Configure(EntityTypeBuilder<ContagemFisica> builder)
        {
            // DataContagem is part of the key, so counting the same product, lot and deposit again
            // on a new date adds a row instead of replacing the earlier count. Because every key
            // part must be non-null in EF Core, NumeroLote always needs a value.
            builder.ToTable("InventaEst")
                .HasKey(c => new {
                                   c.CodigoFilial,
                                   c.CodigoProduto,
                                   c.NumeroLote,
                                   c.DataContagem,
                                   c.CodigoDeposito
                                 });

            builder.Property(c => c.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(c => c.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(c => c.DigitoVerificador).HasColumnName("dv").HasColumnType("varchar");
            builder.Property(c => c.Unidade).HasColumnName("unidade").HasColumnType("varchar");
            builder.Property(c => c.DescricaoProduto).HasColumnName("descr").HasColumnType("varchar");
            // Precision 13 with scale 3 allows ten digits before the point and three after, for
            // example 1234567890.123.
            builder.Property(c => c.QuantidadeProdutoEstocado).HasColumnName("quant").HasPrecision(13, 3);
            builder.Property(c => c.CodigoDeposito).HasColumnName("deposito").HasColumnType("varchar");
            builder.Property(c => c.NumeroLote).HasColumnName("numlote").HasColumnType("varchar");
            // No column type is set for the date, so the provider's default for the property's
            // type applies; since it is a key part, its exact stored value must match on lookups.
            builder.Property(c => c.DataContagem).HasColumnName("datacontagem");
        }
    }
}
