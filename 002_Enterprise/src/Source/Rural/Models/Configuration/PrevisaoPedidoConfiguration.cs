/*
 * Maps PrevisaoPedido onto the PrevCliCad table, keyed by Item, and gives its properties their
 * stored column names. It converts the parcel type, the parcel count and the delivery flag to
 * their column types. It also sets up two one-to-many links: each row belongs to a Pedido through
 * NumeroPedido and to a CarenciaParcela through CarenciaParcelaOid.
 */
using Enterprise.Models;
using Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class PrevisaoPedidoConfiguration : IEntityTypeConfiguration<PrevisaoPedido>
    {
        public void Configure(EntityTypeBuilder<PrevisaoPedido> builder)
        {
            builder.ToTable("PrevCliCad").HasKey(p => p.Item);
            builder.Property(p => p.Item).HasColumnName("Item");
            builder.Property(p => p.NumeroPedido).HasColumnName("NumPed");
            builder.Property(p => p.CodigoFilial).HasColumnName("Filial");
            builder.Property(p => p.TipoDocumento).HasColumnName("TipoDoc");
            // Stored as text in the same way as the supplier mapping: 3 is written as "3", and a
            // non-numeric stored value throws when read.
            builder.Property(d => d.TipoParcela).HasColumnName("TipoPar")
                .HasConversion(v => v.ToString(), v => Convert.ToInt32(v));
            // No clamping here: any int, including a negative one, is written as a decimal, and
            // Convert.ToInt32 rounds it back on reading.
            builder.Property(p => p.NumeroParcelas).HasColumnName("numParc")
                .HasConversion(v => (Convert.ToDecimal(v)), v => Convert.ToInt32(v));
            builder.Property(p => p.DataPrevisto).HasColumnName("DtPrev");
            builder.Property(p => p.ValorPrevisto).HasColumnName("ValPrev");
            builder.Property(p => p.CarenciaParcelaOid).HasColumnName("RCarenciaParcela");
            // The flag is kept as a decimal: true is stored as 1 and false as 0, and on reading
            // any non-zero value, such as 2, counts as true.
            builder.Property(p => p.ReceberNaEntrega).HasColumnName("recdocentrega")
                .HasConversion(v => v == true ? 1m : 0m, v => v != 0);
            builder.Property(p => p.ClienteOid).HasColumnName("oidCliente");
            builder.Property(p => p.DocOrigem).HasColumnName("rDocDeOrigem");
            builder.Property(p => p.ContaPorta).HasColumnName("ContaPorta");
            builder.Property(p => p.OidContaPag).HasColumnName("OIDContaPag");
            builder.Property(p => p.Tpo).HasColumnName("Tpo");
            // OidCaixa is stored in the localporta column rather than a column named after the
            // property.
            builder.Property(p => p.OidCaixa).HasColumnName("localporta");
            builder.Property(p => p.DataRecebimento).HasColumnName("recebido");
            builder.Property(p => p.ValorRecebido).HasColumnName("valrec");            

            // Relações
            builder.HasOne(p => p.Pedido).WithMany(p => p.PrevisaoPedido).HasForeignKey(p => p.NumeroPedido);
            // Both parents have inverse collections, so a Pedido or CarenciaParcela loaded with
            // its collection gets these rows in PrevisaoPedido or PrevisoesPedidos.
            builder.HasOne(p => p.CarenciaParcela).WithMany(p => p.PrevisoesPedidos).HasForeignKey(p => p.CarenciaParcelaOid);
        }
    }
}
