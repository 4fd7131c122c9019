/*
 * Maps ParcelaPlano to its table keyed by Oid and links it to many CarenciasParcelas and to one
 * PlanoPagamento.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ParcelaPlanoConfiguration : IEntityTypeConfiguration<ParcelaPlano>
    {
        public void Configure(EntityTypeBuilder<ParcelaPlano> builder)
        {
            builder.ToTable("ParcelaPlano").HasKey(p => p.Oid);
            builder.Property(p => p.Oid).HasColumnName("Oid");
            builder.Property(p => p.PlanoDePagamentoOid).HasColumnName("RPlanoDePagamento");
            builder.HasMany(p => p.CarenciasParcelas).WithOne(p => p.ParcelaPlano).HasForeignKey(p => p.ParcelaPlanoOid);
            // PlanoDePagamentoOid is mapped to the RPlanoDePagamento column above and serves as
            // this foreign key, so the relationship reads and writes that column.
            builder.HasOne(p => p.PlanoPagamento).WithMany(p => p.ParcelasPlanos).HasForeignKey(p => p.PlanoDePagamentoOid);
        }
    }
}
