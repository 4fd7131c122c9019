/*
 * Maps ProdutoLocalFilial to PRODUTOLOCALFILIAL, and every column configured here is part of the
 * key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{


    public class ProdutoLocalFilialConfiguration : IEntityTypeConfiguration<ProdutoLocalFilial>
    {
        public void Configure(EntityTypeBuilder<ProdutoLocalFilial> builder)
        {
            // A row is identified by product, branch and location class together, so one product
            // can appear under many branches and classes, but each triple only once.
            builder.ToTable("PRODUTOLOCALFILIAL").HasKey(d => new { d.CodigoProduto, d.CodigoFilial, d.ClasseLocal });

            builder.Property(d => d.CodigoProduto)
                .HasColumnName("CODPRO")
                .HasColumnType("varchar");

            builder.Property(d => d.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");

            builder.Property(d => d.ClasseLocal)
                .HasColumnName("clasloc")
                .HasColumnType("varchar");
        }
    }
}
