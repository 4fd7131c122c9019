/*
 * Maps financial acts onto the AtoFinanceiro table, pointing the reversal, return document and
 * type references at their r-prefixed legacy columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class AtoFinanceiroConfiguration : IEntityTypeConfiguration<AtoFinanceiro>
    {
        public void Configure(EntityTypeBuilder<AtoFinanceiro> builder)
        {
            builder.ToTable("AtoFinanceiro");

            builder.Property(d => d.EstornoOid).HasColumnName("rEstorno"); 
            builder.Property(d => d.DocumentoDeDevolucaoOid).HasColumnName("RDOCDEVOLUCAO"); 
            builder.Property(d => d.TipoOid).HasColumnName("rTipo"); 
            // Data gets no explicit name, so it maps to a column also named Data.
            builder.Property(d => d.Data); 



        }
    }
}
