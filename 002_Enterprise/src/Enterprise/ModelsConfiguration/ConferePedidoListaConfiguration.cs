/*
 * Maps ConferePedidoLista to its table with a composite key of four columns and renames each key
 * property to its column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ConferePedidoListaConfiguration : IEntityTypeConfiguration<ConferePedidoLista>
    {
        public void Configure(EntityTypeBuilder<ConferePedidoLista> builder)
        {
            // A row is identified only by all four values together. Two rows with the same
            // CodigoProduto and NumeroPedio but a different NumeroLista or NumeroOrdem are
            // separate entities.
            builder.ToTable("ConferePedidoLista")
                   .HasKey(d => new
                   {
                       d.CodigoProduto,
                       d.NumeroLista,
                       d.NumeroPedio,
                       d.NumeroOrdem
                   });

            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro");
            builder.Property(d => d.NumeroLista).HasColumnName("NumeroLista");
            builder.Property(d => d.NumeroPedio).HasColumnName("NumPed");
            builder.Property(d => d.NumeroOrdem).HasColumnName("NumOrd");
        }
    }
}
