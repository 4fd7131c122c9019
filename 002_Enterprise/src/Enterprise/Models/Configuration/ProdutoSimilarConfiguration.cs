/*
 * Maps ProdutoSimilar onto the SimilarCad table, giving each property its column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ProdutoSimilarConfiguration : IEntityTypeConfiguration<ProdutoSimilar>
{
    public void Configure(EntityTypeBuilder<ProdutoSimilar> builder)
    {
        // The key is the pair CodigoProduto, CodigoInternoSimilar, not Id, so EF Core tracks at
        // most one row per pair.
        builder.ToTable("SimilarCad")
            .HasKey(d => new { d.CodigoProduto, d.CodigoInternoSimilar });

        builder.Property(d => d.Id).HasColumnName("ID");
        // The varchar column type is given without a length.
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.CodigoInterno).HasColumnName("codinterno");
        builder.Property(d => d.DigitoVerificador).HasColumnName("DV");
        builder.Property(d => d.CodigoProdutoSimilar).HasColumnName("codprosim");
        builder.Property(d => d.DigitoVerificadorSimilar).HasColumnName("dvsim");
        builder.Property(d => d.CodigoInternoSimilar).HasColumnName("codintsim");
    }
}
