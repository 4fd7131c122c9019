/*
 * Maps AcompanhamentoBoleto to table AcompanhamentoBoleto keyed by Oid, storing each Oid-style
 * reference in an R-prefixed column. Only ContaReceber and CaixaBancaria get navigations, each
 * many-to-one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
   public class AcompanhamentoBoletoConfiguration : IEntityTypeConfiguration<AcompanhamentoBoleto>
   {
      public void Configure(EntityTypeBuilder<AcompanhamentoBoleto> builder)
      {
         builder.ToTable("AcompanhamentoBoleto").HasKey(p => p.Oid);
         builder.Property(p => p.Oid).HasColumnName("Oid");
         builder.Property(p => p.OidContaReceber).HasColumnName("RContaAReceber");
         // OidOperacao and OidEstorno only map to columns; no relationship is declared for them.
         builder.Property(p => p.OidOperacao).HasColumnName("ROperacao");
         builder.Property(p => p.OidEstorno).HasColumnName("REstorno");
         builder.Property(p => p.OidCaixaBancaria).HasColumnName("RCaixaBancaria");
         builder.Property(p => p.IdIntegracao).HasColumnName("IDINTEGRACAO");
         builder.Property(a => a.RetornoTX2).HasColumnName("RETORNOTX2");
         // WithMany() with no argument means the principal entity exposes no collection back to
         // these rows.
         builder.HasOne(p => p.ContaReceber).WithMany().HasForeignKey(p => p.OidContaReceber);
         builder.HasOne(p => p.CaixaBancaria).WithMany().HasForeignKey(p => p.OidCaixaBancaria);
      }
   }
}
