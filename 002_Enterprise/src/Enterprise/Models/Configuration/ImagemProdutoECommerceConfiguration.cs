/*
 * Maps ImagemProdutoEcommerce onto IMAGEM_PRODUTO_ECOMMERCE, keyed by ID. Each image row points to
 * one ProdutoECommerce through IDPRODUTOECOMMERCE, many images may share a product, and the image
 * order is stored as a decimal.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class ImagemProdutoECommerceConfiguration : IEntityTypeConfiguration<ImagemProdutoEcommerce>
    {
        public void Configure(EntityTypeBuilder<ImagemProdutoEcommerce> builder)
        {
            builder.ToTable("IMAGEM_PRODUTO_ECOMMERCE")
                .HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.ProdutoECommerceId).HasColumnName("IDPRODUTOECOMMERCE");
            builder.Property(d => d.Imagem).HasColumnName("IMAGEM");
            builder.Property(d => d.UrlImagemCatalogo).HasColumnName("URLIMAGEMCATALOGO");
            // Ordem is written through Convert.ToDecimal and read back with Convert.ToInt32, which
            // rounds halves to even. A stored 2.5 reads as 2 and 3.5 as 4.
            builder.Property(d => d.Ordem).HasColumnName("ORDEM").HasConversion(v => Convert.ToDecimal(v), v => Convert.ToInt32(v));
            // WithMany() names no collection, so the product has no navigation to its images. Find
            // them by ProdutoECommerceId.
            builder.HasOne(d => d.ProdutoECommerce)
                .WithMany()
                .HasForeignKey(d => d.ProdutoECommerceId);
        }
    }
}
