/*
 * Maps order volume details to CARVOLUPEDIDO, keyed by order number, separation-order page,
 * sequence and load number together, so one order can have several rows that differ in page,
 * sequence or load.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CaracteristicaVolumePedidoConfiguration : IEntityTypeConfiguration<CaracteristicaVolumePedido>
    {
        public void Configure(EntityTypeBuilder<CaracteristicaVolumePedido> builder)
        {
            builder.ToTable("CARVOLUPEDIDO")
                .HasKey(e => new { e.NumeroPedido, e.PaginaOrdemSeparacao, e.SequenciaOrdemSeparacao, e.NumeroCarga });

            builder.Property(d => d.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(d => d.PaginaOrdemSeparacao).HasColumnName("PAGINAORDEMSEPARACAO");
            builder.Property(d => d.SequenciaOrdemSeparacao).HasColumnName("SEQUENCIAORDEMSEPARACAO");
            // NumeroCarga is stored in NUMEROLISTA, the same column name Carga uses for its key.
            builder.Property(d => d.NumeroCarga).HasColumnName("NUMEROLISTA");
            builder.Property(d => d.QuantidadeVolume).HasColumnName("QTDEVOLUME");
            builder.Property(d => d.PesoLiquido).HasColumnName("PESOLIQUIDO");
            builder.Property(d => d.PesoBruto).HasColumnName("PESOBRUTO");
            builder.Property(d => d.TipoVolume).HasColumnName("TIPOVOLUME");
            builder.Property(d => d.idClienteCentroCusto).HasColumnName("idClienteCentroCusto");
            builder.Property(d => d.ImpEtiqueta).HasColumnName("ImpEtiqueta");
        }
    }
}
