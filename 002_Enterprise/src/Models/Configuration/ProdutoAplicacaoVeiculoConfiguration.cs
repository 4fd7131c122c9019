/*
 * Maps ProdutoAplicacaoVeiculo to the PRODUTOAPLICACAO table. Each row links a product to a
 * vehicle model for a range of years.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ProdutoAplicacaoVeiculoConfiguration : IEntityTypeConfiguration<ProdutoAplicacaoVeiculo>
    {
        public void Configure(EntityTypeBuilder<ProdutoAplicacaoVeiculo> builder)
        {
            // The composite key allows only one row per product-and-model pair, so a second year
            // range for the same pair can't be stored.
            builder.ToTable(name: "PRODUTOAPLICACAO")
                .HasKey(e => new { e.CodigoProduto, e.ModeloVeiculo });

            builder.Property(e => e.CodigoProduto).HasColumnType("varchar").HasColumnName("CodPro");
            builder.Property(e => e.AnoFinal).HasColumnName("ANOFINAL");
            builder.Property(e => e.AnoInicial).HasColumnName("ANOINICIAL");
            builder.Property(e => e.ModeloVeiculo).HasColumnName("RMODELOVEICULO");
        }
    }
}
