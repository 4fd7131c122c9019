/*
 * Maps the ItemConhecimentoTransporte entity to its table for EF Core, using a four-part key and
 * upper-case column names.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ItemConhecimentoTransporteConfiguration : IEntityTypeConfiguration<ItemConhecimentoTransporte>
    {
        public void Configure(EntityTypeBuilder<ItemConhecimentoTransporte> builder)
        {
            // The order of the parts here is the key's order, so DbSet.Find takes the
            // NumeroConhecimento, NumeroLista, NumeroPedido and ItemOid values in that sequence.
            builder.ToTable("ItemConhecimentoTransporte")
                .HasKey(d => new
                {
                    d.NumeroConhecimento,
                    d.NumeroLista,
                    d.NumeroPedido,
                    d.ItemOid
                });

            builder.Property(d => d.NumeroConhecimento).HasColumnName("NUMEROCONHECIMENTO");
            builder.Property(d => d.NumeroLista).HasColumnName("NUMEROLISTA");
            builder.Property(d => d.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(d => d.ItemOid).HasColumnName("RITEM");
        }
    }
}
