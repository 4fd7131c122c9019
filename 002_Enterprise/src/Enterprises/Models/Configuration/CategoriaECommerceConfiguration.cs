/*
 * Maps e-commerce categories to CATEGORIA_ECOMMERCE as a tree, where RSUPER names the parent
 * category, RPLATAFORMA the platform and CODIGOCATALOGO a catalog code.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CategoriaECommerceConfiguration : IEntityTypeConfiguration<CategoriaECommerce>
    {
        public void Configure(EntityTypeBuilder<CategoriaECommerce> builder)
        {
            builder.ToTable("CATEGORIA_ECOMMERCE")
                .HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.Codigo).HasColumnName("CODIGO");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
            builder.Property(d => d.CategoriaECommercePaiId).HasColumnName("RSUPER");
            builder.Property(d => d.CodigoCatalogo).HasColumnName("CODIGOCATALOGO");

            // IsRequired(false) makes the parent optional, so a row with a null RSUPER is a root
            // category and is not rejected on save for lacking a parent.
            builder.HasOne(c => c.CategoriaECommercePai)
                .WithMany()
                .HasForeignKey(c => c.CategoriaECommercePaiId)
                .IsRequired(false);
        }
    }
}
