/*
 * Maps ConferePedidoItemLote to its table as a keyless entity, so EF Core can query rows but never
 * tracks or saves changes to them. NumeroOrdem reads the NumOrd column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ConferePedidoItemLoteConfiguration : IEntityTypeConfiguration<ConferePedidoItemLote>
    {
        public void Configure(EntityTypeBuilder<ConferePedidoItemLote> builder)
        {
            builder.ToTable("ConferePedidoItemLote")
                   .HasNoKey();

            builder.Property(d => d.NumeroOrdem).HasColumnName("NumOrd");
        }
    }
}
