/*
 * Maps the ConfereSaidaSemLote entity onto the ConfereSemLote table for EF Core, naming each
 * column and setting a four-part composite key that EF Core applies when it builds the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ConfereSemLoteConfiguration : IEntityTypeConfiguration<ConfereSaidaSemLote>
    {
        public void Configure(EntityTypeBuilder<ConfereSaidaSemLote> builder)
        {
            // The key combines filial, pedido, produto and item in that order, so two rows may
            // share any three of these values but never all four.
            builder.ToTable("ConfereSemLote")
                .HasKey(i => new
                {
                    i.CodigoFilial,
                    i.NumeroPedido,
                    i.CodigoProduto,
                    i.NumeroItem
                });

            // Only the two text key columns get an explicit varchar type; every other column here
            // takes the provider's default SQL type for its CLR type.
            builder.Property(i => i.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");

            builder.Property(i => i.NumeroPedido)
                .HasColumnName("NumPed");
            
            builder.Property(i => i.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder.Property(i => i.NumeroItem)
                .HasColumnName("RItem");

            builder.Property(i => i.QuantidadeConferida)
                .HasColumnName("QtdConferido");

            builder.Property(i => i.QuantidadeDanificada)
                .HasColumnName("QTDDANIFICADO");

            builder.Property(i => i.Carga)
                .HasColumnName("CARGA");

            builder.Property(i => i.Situacao)
                .HasColumnName("SITUACAO");

            builder.Property(i => i.ItemVolume)
                .HasColumnName("RITEMVOLUME");
                
        }
    }
}
