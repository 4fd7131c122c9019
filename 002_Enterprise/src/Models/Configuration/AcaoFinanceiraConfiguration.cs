/*
 * Maps AcaoFinanceira to table AcaoFinanceira keyed by Oid; no schema is given, so the context's
 * default schema applies.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   public class AcaoFinanceiraConfiguration : IEntityTypeConfiguration<AcaoFinanceira>
   {
      public void Configure(EntityTypeBuilder<AcaoFinanceira> builder)
      {
         builder.ToTable("AcaoFinanceira").HasKey(c => c.Oid);
         builder.Property(d => d.Oid).HasColumnName("Oid");
         // Reference values use r-prefixed columns, and no navigation is configured for them here.
         builder.Property(d => d.ContaOid).HasColumnName("rConta");
         builder.Property(d => d.AtoFinanceiroOid).HasColumnName("rAtoFinanceiro");
      }
   }
}
