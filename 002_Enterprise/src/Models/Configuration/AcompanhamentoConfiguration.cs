/*
 * Maps Acompanhamento to table Acompanhamento with Oid as key, binding each property to an
 * explicitly named column; no relationships are configured, so ItemOid, UsuarioOid and TipoOid are
 * plain values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AcompanhamentoConfiguration : IEntityTypeConfiguration<Acompanhamento>
   {
      public void Configure(EntityTypeBuilder<Acompanhamento> builder)
      {
         builder.ToTable("Acompanhamento").HasKey(a => a.Oid);

         builder.Property(a => a.Oid).HasColumnName("OID");
         builder.Property(a => a.ItemOid).HasColumnName("RITEM");
         builder.Property(a => a.UsuarioOid).HasColumnName("rUsuario");
         builder.Property(a => a.TipoOid).HasColumnName("rTipo");
         builder.Property(a => a.Data).HasColumnName("Data");
         // Forces the varchar store type instead of the provider's default string type.
         builder.Property(a => a.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
         builder.Property(a => a.SituacaoCodigo).HasColumnName("Situacao");
         builder.Property(a => a.ProximoContato).HasColumnName("ProximoContato");
      }
   }
}
