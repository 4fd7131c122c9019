/*
 * Maps records that set invoice-side and order-side quantities, prices and costs side by side onto
 * AtendePedidoCompra, keyed by a database-generated Oid, and links each record to its supplier
 * order by order number.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class AtendePedidoCompraConfiguration : IEntityTypeConfiguration<AtendePedidoCompra>
    {
        public void Configure(EntityTypeBuilder<AtendePedidoCompra> builder)
        {
            builder.ToTable("AtendePedidoCompra").HasKey(d => d.Oid);

            // ValueGeneratedOnAdd leaves Oid for the database to fill on insert, and EF reads the
            // generated value back into the entity.
            builder.Property(d => d.Oid).HasColumnName("Oid").ValueGeneratedOnAdd();
            builder.Property(d => d.Tipo).HasColumnName("Tipo");
            builder.Property(d => d.NumeroNota).HasColumnName("NumeroNota");
            // Fixed length without Unicode maps to char(5); SQL Server pads shorter values with
            // spaces, so "12" is read back as "12   " and comparisons in code must allow for the
            // trailing blanks.
            builder.Property(e => e.ItemNota).HasColumnName("ItemNota").HasMaxLength(5).IsFixedLength(true).IsUnicode(false);
            builder.Property(d => d.NumeroPedido).HasColumnName("NumeroPedido");
            builder.Property(d => d.ItemPedido).HasColumnName("ItemPedido").HasMaxLength(5).IsFixedLength(true).IsUnicode(false);
            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasMaxLength(5).IsFixedLength(true).IsUnicode(false);
            builder.Property(d => d.Unidade).HasColumnName("Unidade").HasMaxLength(3).IsFixedLength(true).IsUnicode(false);
            builder.Property(d => d.Ocorrencia).HasColumnName("Ocorrencia").HasMaxLength(254).IsUnicode(false);
            builder.Property(d => d.CodigoSenhaLiberacao).HasColumnName("CodSen").HasMaxLength(5).IsFixedLength(true).IsUnicode(false);
            builder.Property(d => d.Processado).HasColumnName("Processado").HasColumnType("datetime");
            // Quantities keep 3 decimal places within 18 digits; prices and costs below keep 4
            // within 20, so 1.23456 is stored as 1.2346.
            builder.Property(d => d.QuantidadeNota).HasColumnName("QuantidadeNota").HasPrecision(18, 3);
            builder.Property(d => d.QuantidadePedido).HasColumnName("QuantidadePedido").HasPrecision(18, 3);
            builder.Property(d => d.PrecoNota).HasColumnName("PrecoNota").HasPrecision(20, 4);
            builder.Property(d => d.PrecoPedido).HasColumnName("PrecoPedido").HasPrecision(20, 4);
            builder.Property(d => d.CustoNota).HasColumnName("CustoNota").HasPrecision(20, 4);
            builder.Property(d => d.CustoPedido).HasColumnName("CustoPedido").HasPrecision(20, 4);
            builder.Property(d => d.IdPreEntrada).HasColumnName("IdPreEntrada");

            builder.HasOne(d => d.PedidoFornecedor).WithMany().HasForeignKey(d => d.NumeroPedido);
        }
    }
}
