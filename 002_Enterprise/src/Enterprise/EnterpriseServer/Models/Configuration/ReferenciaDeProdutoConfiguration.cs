/*
 * Maps ReferenciaDeProduto to the ProdRefCad table, keyed by the pair of product code and
 * reference, so a row is found by that pair and not by ID.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ReferenciaDeProdutoConfiguration : IEntityTypeConfiguration<ReferenciaDeProduto>
{
    public void Configure(EntityTypeBuilder<ReferenciaDeProduto> builder)
    {
        builder.ToTable("ProdRefCad").HasKey(d => new { d.CodigoProduto, d.Referencia });

        // ID is mapped as an ordinary column here and is not part of the key.
        builder.Property(d => d.ID).HasColumnName("ID");

        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.Referencia).HasColumnName("referencia");
        builder.Property(d => d.CodigoDeBarraEAN).HasColumnName("CODIGOBARRAEAN");
        builder.Property(d => d.CodigoEAN).HasColumnName("CODEAN");
    }
}
