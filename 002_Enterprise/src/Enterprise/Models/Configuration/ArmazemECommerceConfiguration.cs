/*
 * Maps e-commerce warehouses onto ARMAZEM_ECOMMERCE, keyed by ID, and ties each warehouse to its
 * stock rows through a one-to-many relationship.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ArmazemECommerceConfiguration : IEntityTypeConfiguration<ArmazemECommerce>
    {
        public void Configure(EntityTypeBuilder<ArmazemECommerce> builder)
        {
            builder.ToTable("ARMAZEM_ECOMMERCE").HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.OidPlataforma).HasColumnName("RPLATAFORMA");
            builder.Property(d => d.Codigo).HasColumnName("CODIGO");
            builder.Property(d => d.Descricao).HasColumnName("DESCRICAO");
            builder.Property(d => d.PercentualEstoque).HasColumnName("PERCENTUALESTOQUE");
            // The column holds an integer flag: true is written as 1 and false as 0, while reading
            // treats only 0 as false, so a stored 2 comes back as true.
            builder.Property(d => d.Desativado)
                .HasConversion(
                     writeValue => writeValue == true ? 1 : 0,
                     readValue => readValue == 0 ? false : true)
                .HasColumnName("DESATIVADO");

            builder.HasMany(d => d.EstoquesArmazem).WithOne(e => e.ArmazemECommerce);
        }
    }
}
