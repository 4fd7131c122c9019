/*
 * Maps the Acao entity for Entity Framework Core to table Acao in schema web, keyed by Codigo, and
 * links each Acao to one Funcionalidade whose Acoes collection holds it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AcaoConfiguration : IEntityTypeConfiguration<Acao>
   {
      public void Configure(EntityTypeBuilder<Acao> builder)
      {
         builder.ToTable("Acao", "web").HasKey(a => a.Codigo);
         builder.Property(a => a.Codigo).HasColumnName("Codigo");
         builder.Property(a => a.Descricao).HasColumnName("Descricao");
         builder.Property(a => a.Sigla).HasColumnName("Sigla");
         builder.Property(a => a.CodigoFuncionalidade).HasColumnName("CodigoFuncionalidade");
         // CodigoFuncionalidade is the foreign key column for this link.
         builder.HasOne(n => n.Funcionalidade).WithMany(i => i.Acoes).HasForeignKey(n => n.CodigoFuncionalidade);
      }
   }
}
