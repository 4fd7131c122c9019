/*
 * Maps AditivoFaixa to table AditivoFaixa keyed by Oid; its four references to filial, item, tipo
 * and pessoa are stored as R-prefixed columns with no navigations or relationships configured
 * here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
   public class AditivoFaixaConfiguration : IEntityTypeConfiguration<AditivoFaixa>
   {
      public void Configure(EntityTypeBuilder<AditivoFaixa> builder)
      {
         builder.ToTable("AditivoFaixa").HasKey(p => p.Oid);
         builder.Property(d => d.Oid).HasColumnName("Oid");
         builder.Property(d => d.OidFilial).HasColumnName("RFilial");
         builder.Property(d => d.OidItem).HasColumnName("RItem");
         builder.Property(d => d.OidTipo).HasColumnName("RTipo");
         builder.Property(d => d.OidPessoa).HasColumnName("RPessoa");
      }
   }
}
