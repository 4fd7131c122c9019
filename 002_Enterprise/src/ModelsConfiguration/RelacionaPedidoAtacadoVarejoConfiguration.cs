/*
 * Maps RelacionaPedidoAtacadoVarejo to the RELACIONAPEDIDOATACADOVAREJO table keyed by Id. Each
 * row pairs an atacado order and item with a varejo order and item, and every column is named
 * after its property in upper case.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class RelacionaPedidoAtacadoVarejoConfiguration : IEntityTypeConfiguration<RelacionaPedidoAtacadoVarejo>
    {
        public void Configure(EntityTypeBuilder<RelacionaPedidoAtacadoVarejo> builder)

        {
            builder.ToTable("RELACIONAPEDIDOATACADOVAREJO")
                .HasKey(i => i.Id);

            builder.Property(i => i.Id).HasColumnName("ID");
            builder.Property(i => i.PedidoAtacado).HasColumnName("PEDIDOATACADO");
            builder.Property(i => i.ItemAtacado).HasColumnName("ITEMATACADO");
            builder.Property(i => i.PedidoVarejo).HasColumnName("PEDIDOVAREJO");
            builder.Property(i => i.ItemVarejo).HasColumnName("ITEMVAREJO");
        }
    }
}
