/*
 * Maps the join entity between e-commerce products and categories to PRODUTO_CATEGORIA_ECOMMERCE.
 * It keys the entity on ID and sets a foreign key to each side. The Principal flag is stored as an
 * integer.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ProdutoCategoriaECommerceConfiguration : IEntityTypeConfiguration<ProdutoCategoriaECommerce>
    {
        public void Configure(EntityTypeBuilder<ProdutoCategoriaECommerce> builder)
        {
            builder.ToTable("PRODUTO_CATEGORIA_ECOMMERCE")
                .HasKey(d => new { d.Id });

            builder.Property(n => n.Id).HasColumnName(name: "ID");
            builder.Property(n => n.ProdutoECommerceId).HasColumnName(name: "RPRODUTOECOMMERCE");
            builder.Property(n => n.CategoriaECommerceId).HasColumnName(name: "RCATEGORIAECOMMERCE");
            // true is written as 1 and false as 0. On read, any nonzero value, such as 2 or -1,
            // becomes true.
            builder.Property(n => n.Principal).HasColumnName(name: "PRINCIPAL")
                .HasConversion(
                    writeValue => writeValue == true ? 1 : 0,
                    readValue => readValue != 0
                );

            // WithMany() has no argument, so a category has no navigation back to these rows.
            builder.HasOne(d => d.CategoriaECommerce).WithMany()
               .HasForeignKey(d => d.CategoriaECommerceId);

            // Unlike the category side, a product exposes its rows through
            // CategoriasProdutoECommerce.
            builder.HasOne(d => d.ProdutoECommerce).WithMany(x => x.CategoriasProdutoECommerce)
                .HasForeignKey(d => d.ProdutoECommerceId);
        }
    }
}
