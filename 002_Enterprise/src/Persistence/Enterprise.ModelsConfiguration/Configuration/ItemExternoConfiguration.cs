/*
 * Maps ItemExterno to table ItemExterno with its Dado, DadoTexto and RTipo columns. It sets a
 * one-to-one link in which Anexo holds the foreign key ItemOid pointing back at ItemExterno.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models
{
    public class ItemExternoConfiguration : IEntityTypeConfiguration<ItemExterno>
    {
        public void Configure(EntityTypeBuilder<ItemExterno> builder)
        {
            builder.ToTable("ItemExterno");

            builder.Property(p => p.Dado).HasColumnName("Dado");
            builder.Property(p => p.DadoTexto).HasColumnName("DadoTexto");
            builder.Property(p => p.RTipo).HasColumnName("RTipo");

            builder.HasOne(p => p.Anexo).WithOne(p => p.ItemExterno).HasForeignKey<Anexo>(p => p.ItemOid);
        }
    }
}
