/*
 * Maps ItemPedidoServico to ITEMCLISERVICO as a keyless entity and renames four properties to
 * their columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration {
    public class ItemPedidoServicoConfiguration : IEntityTypeConfiguration<ItemPedidoServico> {
        public void Configure(EntityTypeBuilder<ItemPedidoServico> builder) {
            // With no key, EF Core can read these rows in queries but cannot track, update or
            // insert them through SaveChanges.
            builder.ToTable("ITEMCLISERVICO").HasNoKey();
            builder.Property(d => d.CodigoProduto).HasColumnName("CODPRO");
            builder.Property(d => d.Executor).HasColumnName("EXECUTOR");
            builder.Property(d => d.PrecoUnitario).HasColumnName("PRECOUNITARIO");
            builder.Property(d => d.NumeroItem).HasColumnName("RITEM");
        }
    }
}
