/*
 * Maps PlanoPagamento to the PlanoDePagamento table and sets up its one-to-many link to the items
 * in ParcelasPlanos.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PlanoPagamentoConfiguration : IEntityTypeConfiguration<PlanoPagamento>
    {
        public void Configure(EntityTypeBuilder<PlanoPagamento> builder)
        {
            builder.ToTable("PlanoDePagamento");

            builder.Property(p => p.TipoDeDocumentoOid).HasColumnName("RTipoDeDocumento");

            // Each item points back through PlanoPagamento, and its PlanoDePagamentoOid holds the
            // owning plan's key.
            builder.HasMany(p => p.ParcelasPlanos)
                .WithOne(p => p.PlanoPagamento)
                .HasForeignKey(p => p.PlanoDePagamentoOid);
        }
    }
}
