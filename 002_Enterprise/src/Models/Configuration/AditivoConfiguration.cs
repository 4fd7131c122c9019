/*
 * Maps Aditivo to table ADITIVO keyed by OID, with separate date, number, text and long-text value
 * columns, linked to its DadoAdicional and Item, each listing its Aditivos.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AditivoConfiguration : IEntityTypeConfiguration<Aditivo>
   {
      public void Configure(EntityTypeBuilder<Aditivo> builder)
      {
         builder.ToTable("ADITIVO").HasKey(a => a.Oid);
         // ValueGeneratedNever means the database is not expected to create OID, so it must be set
         // before insert.
         builder.Property(a => a.Oid).HasColumnName("OID").ValueGeneratedNever();
         builder.Property(a => a.ValorDataHora).HasColumnName("DTVALOR");
         builder.Property(a => a.ValorNumerico).HasColumnName("NVALOR");
         builder.Property(a => a.ValorTexto).HasColumnName("SVALOR").HasColumnType("varchar");
         builder.Property(a => a.ValorTextoLongo).HasColumnName("LSVALOR");
         builder.Property(a => a.DadoAdicionalOid).HasColumnName("RDEFINICAO");
         builder.Property(a => a.ItemOid).HasColumnName("RITEM");
         // IDENT is treated as database-generated on insert and update, so EF Core reads it back
         // after saving.
         builder.Property(a => a.Ident).HasColumnName("IDENT").ValueGeneratedOnAddOrUpdate();
         builder.HasOne(e => e.DadoAdicional).WithMany(i => i.Aditivos).HasForeignKey(e => e.DadoAdicionalOid);
         builder.HasOne(e => e.Item).WithMany(i => i.Aditivos).HasForeignKey(e => e.ItemOid);
      }
   }
}
