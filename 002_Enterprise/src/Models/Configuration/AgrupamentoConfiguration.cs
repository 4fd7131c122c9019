/*
 * Maps Agrupamento to table AGRUPAMENTO keyed by a caller-supplied OID, with item, group and role
 * references, a VALOR column and a database-generated IDENT.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AgrupamentoConfiguration : IEntityTypeConfiguration<Agrupamento>
   {
      public void Configure(EntityTypeBuilder<Agrupamento> builder)
      {
         builder.ToTable("AGRUPAMENTO").HasKey(a => a.Oid);
         builder.Property(a => a.Oid).HasColumnName("OID").ValueGeneratedNever();
         builder.Property(a => a.ItemOid).HasColumnName("RITEM");
         builder.Property(a => a.GrupoOid).HasColumnName("RGRUPO");
         builder.Property(a => a.PapelOid).HasColumnName("RPAPEL");
         builder.Property(a => a.Valor).HasColumnName("VALOR");
         builder.Property(a => a.Ident).HasColumnName("IDENT").ValueGeneratedOnAddOrUpdate();
         // Only the item reference has a navigation; WithMany() leaves Item without a collection
         // of its Agrupamento rows.
         builder.HasOne(e => e.Item).WithMany().HasForeignKey(e => e.ItemOid);
      }
   }
}
