/*
 * Maps Anexo to table Anexo keyed by Oid; EntidadeOid is stored in RItem and ItemOid in RAnexo.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AnexoConfiguration : IEntityTypeConfiguration<Anexo>
   {
      public void Configure(EntityTypeBuilder<Anexo> builder)
      {
         builder.ToTable("Anexo").HasKey(p => p.Oid);
         builder.Property(p => p.EntidadeOid).HasColumnName("RItem");
         builder.Property(p => p.ItemOid).HasColumnName("RAnexo");
         builder.Property(p => p.Data).HasColumnName("Data");
         // One-to-one where ItemExterno is the dependent: its own Oid is the foreign key to Anexo.
         builder.HasOne(p => p.ItemExterno).WithOne(p => p.Anexo).HasForeignKey<ItemExterno>(p => p.Oid);
      }
   }
}
