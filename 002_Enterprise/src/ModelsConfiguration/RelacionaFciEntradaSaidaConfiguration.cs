/*
 * Maps RelacionaFciEntradaSaida to its table keyed by Id. Each row links an FCI code to an origin
 * order and item, an outgoing order and item, and an order item, plus a quantity and creation
 * data.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class RelacionaFciEntradaSaidaConfiguration : IEntityTypeConfiguration<RelacionaFciEntradaSaida>
    {
        public void Configure(EntityTypeBuilder<RelacionaFciEntradaSaida> builder)
        {
            // The table name comes from nameof, so renaming the entity class also changes the
            // table EF expects.
            builder.ToTable(nameof(RelacionaFciEntradaSaida))
                .HasKey(f => f.Id);

            builder.Property(f => f.Id).HasColumnName("ID");

            // CodigoFci, ItemOrigemFci and ItemSaidaFci are declared as varchar, so they map to
            // non-Unicode columns instead of the provider's default string type.
            builder.Property(f => f.CodigoFci)
                .HasColumnName("CODIGOFCI")
                .HasColumnType("varchar");

            builder.Property(f => f.NumeroOrdemOrigemFci).HasColumnName("FCI_NUMORDORIGEM");

            builder.Property(f => f.ItemOrigemFci)
                .HasColumnName("FCI_RITEMORIGEM")
                .HasColumnType("varchar");

            builder.Property(f => f.NumeroOrdemSaidaFci).HasColumnName("FCI_NUMORDSAIDA");

            builder.Property(f => f.ItemSaidaFci)
                .HasColumnName("FCI_RITEMSAIDA")
                .HasColumnType("varchar");

            builder.Property(f => f.NumeroPedidoFci).HasColumnName("FCI_NUMPED");
            builder.Property(f => f.ItemPedidoFci).HasColumnName("FCI_RITEMPEDIDO");
            builder.Property(f => f.Quantidade).HasColumnName("QUANTIDADE");
            builder.Property(f => f.CriadoEm).HasColumnName("CRIADOEM");
            builder.Property(f => f.OidUsuario).HasColumnName("OIDUSUARIO");
        }
    }
}
