/*
 * Maps ReservaLoteProduto onto the RESERVALOTE table, where each row reserves a quantity of an
 * internal lot of a product for an order line. Configure sets a seven-part key, column names,
 * decimal precision, a bool-to-integer conversion and a link to the owning Filial.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class ReservaLoteProdutoConfiguration: IEntityTypeConfiguration<ReservaLoteProduto>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<ReservaLoteProduto> builder)
        {
            // A reservation is unique only across branch, order, order number, product, item,
            // internal lot and ReservadoPor together; changing any of these means a different row.
            builder.ToTable("RESERVALOTE")
                .HasKey(d => new { d.CodigoFilial, d.NumeroPedido, d.NumeroOrdem, d.CodigoProduto, d.Item, d.LoteInterno, d.ReservadoPor });

            builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(d => d.NumeroPedido).HasColumnName("NumPed");
            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(d => d.LoteInterno).HasColumnName("LoteInterno");
            // Precision 13 and scale 3 hold quantities like 1234567890.125; the same applies to
            // QtdConferido.
            builder.Property(d => d.Quantidade).HasColumnName("Quant").HasPrecision(13, 3);
            builder.Property(d => d.Item).HasColumnName("RItem");
            builder.Property(d => d.ReservadoPor).HasColumnName("ReservadoPor");
            builder.Property(d => d.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(d => d.LoteInternoAnterior).HasColumnName("LOTEINTERNOANTERIOR");
            builder.Property(d => d.DataReserva).HasColumnName("DataReserva");
            builder.Property(d => d.ReservouSaldoFinal).HasColumnName("RESERVOUSALDOFINAL");
            builder.Property(d => d.QuantidadeConferido).HasColumnName("QtdConferido").HasPrecision(13, 3);
            builder.Property(d => d.CodigoDeposito).HasColumnName("Deposito");
            // True is written as 1 and false as 0; on read any nonzero value, such as 2, becomes
            // true.
            builder.Property(d => d.ReservaAutomatica)
                .HasConversion(
                    v => v == true ? 1 : 0, //To database 
                    v => v != 0) //From database
                .HasColumnName("RESERVAAUTOMATICA");

            #region Relacionamento

            // CodigoFilial acts as both foreign key and Filial's alternate key, so EF Core treats
            // Filial.CodigoFilial as unique; Filial has no collection of reservations.
            builder.HasOne(p => p.Filial).WithMany()
                .HasPrincipalKey(p => p.CodigoFilial)
                .HasForeignKey(p => p.CodigoFilial);

            #endregion


        }
    }
}
