/*
 * Maps e-commerce warehouse stock entries to table ESTOQUE_ARMAZEM_ECOMMERCE, each tied to one
 * warehouse through RARMAZEM.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EstoqueArmazemECommerceConfiguration: IEntityTypeConfiguration<EstoqueArmazemECommerce>
{
    public void Configure(EntityTypeBuilder<EstoqueArmazemECommerce> builder)
    {
        builder.ToTable("ESTOQUE_ARMAZEM_ECOMMERCE").HasKey(d => d.Id);

        // Id is given no column name, so it maps to a column named Id, and the database generates
        // its value on insert.
        builder.Property(d => d.Id).ValueGeneratedOnAdd();
        builder.Property(d => d.IdArmazem).HasColumnName("RARMAZEM");
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.Quantidade).HasColumnName("QUANTIDADE");
        builder.Property(d => d.DataEnvio).HasColumnName("DATAENVIO");
        
        // ArmazemECommerce.EstoquesArmazem is the inverse collection, filled through RARMAZEM.
        builder.HasOne(d => d.ArmazemECommerce).WithMany(i => i.EstoquesArmazem).HasForeignKey(d => d.IdArmazem);
    }
}
