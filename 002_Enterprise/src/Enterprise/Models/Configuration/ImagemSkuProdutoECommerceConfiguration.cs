/*
 * Maps ImagemSkuProdutoEcommerce onto IMAGEM_SKU_ECOMMERCE, keyed by ID. Each image row points to
 * one SkuProdutoECommerce through IDSKUECOMMERCE, many images may share a SKU, and the image order
 * is stored as a decimal.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class ImagemSkuProdutoECommerceConfiguration : IEntityTypeConfiguration<ImagemSkuProdutoEcommerce>
    {
        public void Configure(EntityTypeBuilder<ImagemSkuProdutoEcommerce> builder)
        {
            builder.ToTable("IMAGEM_SKU_ECOMMERCE")
                .HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.SkuProdutoECommerceId).HasColumnName("IDSKUECOMMERCE");
            builder.Property(d => d.Imagem).HasColumnName("IMAGEM");
            builder.Property(d => d.UrlImagemCatalogo).HasColumnName("URLIMAGEMCATALOGO");
            // Ordem is written through Convert.ToDecimal and read back with Convert.ToInt32, which
            // rounds halves to even. A stored 1.5 reads as 2 and 0.5 as 0.
            builder.Property(d => d.Ordem).HasColumnName("ORDEM").HasConversion(v => Convert.ToDecimal(v), v => Convert.ToInt32(v));
            // WithMany() names no collection, so the SKU has no navigation to its images. Find
            // them by SkuProdutoECommerceId.
            builder.HasOne(d => d.SkuProdutoECommerce)
                .WithMany()
                .HasForeignKey(d => d.SkuProdutoECommerceId);
        }
    }
}
