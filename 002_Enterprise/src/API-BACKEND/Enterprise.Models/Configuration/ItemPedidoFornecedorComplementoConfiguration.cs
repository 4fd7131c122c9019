/*
 * Maps the ItemPedidoFornecedorComplemento entity onto the ItemForComplemento table as a keyless
 * type, renaming each property to its column. Contract and product codes are stored as varchar.
 * The other properties keep the provider's default column types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemPedidoFornecedorComplementoConfiguration : IEntityTypeConfiguration<ItemPedidoFornecedorComplemento>
    {
        public void Configure(EntityTypeBuilder<ItemPedidoFornecedorComplemento> builder)
        {
            // With no key, EF Core can read rows from this table but cannot track them. It cannot
            // insert, update or delete them through SaveChanges, and it cannot link them as the
            // dependent side of a relationship.
            builder
                .ToTable("ItemForComplemento")
                .HasNoKey();

            builder
                .Property(x => x.NumeroPedido)
                .HasColumnName("NumPed");

            // Setting varchar makes the column non-Unicode, unlike the default string mapping. The
            // same applies to the three contract columns below.
            builder
                .Property(x => x.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder
                .Property(x => x.Contrato)
                .HasColumnName("Contrato");

            builder
                .Property(x => x.ContratoBonificacao)
                .HasColumnName("ContratoBonificacao")
                .HasColumnType("varchar");

            builder
                .Property(x => x.ContratoEqualizacao)
                .HasColumnName("ContratoEqualizacao")
                .HasColumnType("varchar");

            builder
                .Property(x => x.ContratoVpc)
                .HasColumnName("ContratoVpc")
                .HasColumnType("varchar");

            // No precision is set here or for the quantity and value columns, so their decimal
            // shape comes from the provider's conventions, not from this class.
            builder
                .Property(x => x.PercentualVpc)
                .HasColumnName("PercentualVpc");

            builder
                .Property(x => x.QuantidadeAtendidaContrato)
                .HasColumnName("QuantAtendidaContrato");

            builder
                .Property(x => x.ValorBonificacao)
                .HasColumnName("ValBonificacao");

            builder
                .Property(x => x.ValorEqualizacao)
                .HasColumnName("ValEqualizacao");
        }
    }
}
