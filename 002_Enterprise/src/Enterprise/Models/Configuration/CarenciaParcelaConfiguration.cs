/*
 * Maps installment grace periods to CarenciaParcela and places each one between the plan
 * installment it belongs to and the order forecasts that point to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CarenciaParcelaConfiguration : IEntityTypeConfiguration<CarenciaParcela>
    {
        public void Configure(EntityTypeBuilder<CarenciaParcela> builder)
        {
            builder.ToTable("CarenciaParcela")
                .HasKey(p => p.Oid);

            builder.Property(p => p.Oid).HasColumnName("Oid");
            builder.Property(p => p.ParcelaPlanoOid).HasColumnName("RParcelaPlano");

            builder.HasMany(p => p.PrevisoesPedidos)
                .WithOne(p => p.CarenciaParcela)
                .HasForeignKey(p => p.CarenciaParcelaOid);

            // ParcelaPlano lists its grace periods in CarenciasParcelas, so that collection and
            // this reference describe the same RParcelaPlano foreign key.
            builder.HasOne(p => p.ParcelaPlano)
                .WithMany(p => p.CarenciasParcelas)
                .HasForeignKey(p => p.ParcelaPlanoOid);
        }
    }
}
