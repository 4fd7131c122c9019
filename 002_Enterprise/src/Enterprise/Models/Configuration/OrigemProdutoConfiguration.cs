/*
 * Maps OrigemProduto to the OrigemProduto table for EF Core, keyed by its varchar origin code.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class OrigemProdutoConfiguration : IEntityTypeConfiguration<OrigemProduto>
{
    public void Configure(EntityTypeBuilder<OrigemProduto> builder)
    {
        // The key is a varchar code rather than a numeric id, so lookups match on the stored text.
        builder.ToTable("OrigemProduto").HasKey(c => c.CodigoOrigem);
        builder.Property(c => c.CodigoOrigem).HasColumnName("codigo").HasColumnType("varchar");
        builder.Property(c => c.Descricao).HasColumnName("descr").HasColumnType("varchar");
    }
}
