/*
 * Maps PedidoFornecedor to table PEDIFORCAD for Entity Framework Core, keyed by NumeroPedido
 * alone. Most properties only get a column name and leave their column types to EF Core's
 * conventions. The flag properties carry value converters because the table stores flags in three
 * forms: S/N text, a decimal 1/0 and a byte 1/0.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Enterprise.ModelsConfiguration
{
    public class PedidoFornecedorConfiguration : IEntityTypeConfiguration<PedidoFornecedor>
    {
        public void Configure(EntityTypeBuilder<PedidoFornecedor> builder)
        {
            // The anonymous type has one member, so this is a single-column key on NumPed, the
            // same as HasKey(d => d.NumeroPedido).
            builder.ToTable("PEDIFORCAD").HasKey
           (
            d => new {
                d.NumeroPedido
            }
           );

            //Propriedades
            builder.Property(d => d.NumeroPedido)
                .HasColumnName("NumPed");
            builder.Property(d => d.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");
            builder.Property(d => d.CodigoComprador)
                .HasColumnName("Comprador");
            builder.Property(d => d.OidFornecedor)
                .HasColumnName("CodFor");
            builder.Property(d => d.TPO)
                .HasColumnName("TPO");

            builder.Property(d => d.DataPedido)
                .HasColumnName("DtPedido");
            builder.Property(d => d.OidCondicaoPagamento)
                .HasColumnName("CondPag");
            builder.Property(d => d.DataPrevisaoFaturamento)
                .HasColumnName("DtPrevFat");
            builder.Property(d => d.DataPrevisaoEntrega)
                .HasColumnName("DtPrevRec");
            builder.Property(d => d.ValorFrete)
                .HasColumnName("ValFrete");
            builder.Property(d => d.Observacao)
                .HasColumnName("Obs");
            builder.Property(d => d.Observacao2)
                .HasColumnName("Obs2");
            builder.Property(d => d.Observacao3)
                .HasColumnName("Obs3");
            builder.Property(d => d.Transportadora)
                .HasColumnName("TRANSPORT");
            // True is written as S and false as N. On read, S gives true, while blank text or
            // anything else, including a lowercase s, gives false. TipoFreteCIF below uses the
            // same mapping.
            builder.Property(d => d.Deposito)
                .HasColumnName("DEPOSITO")
                .HasConversion(v => v ?? false ? "S" : "N",
                               v => string.IsNullOrWhiteSpace(v) ? false : v == "S" ? true : false);

            builder.Property(d => d.QuantidadeParcelasGeradas)
                .HasColumnName("QTPag");

            builder.Property(d => d.OidMoeda)
                .HasColumnName("MoedCor");

            builder.Property(d => d.TipoFreteCIF)
                .HasColumnName("CIF")
                .HasConversion(
                    v => v ?? false ? "S" : "N",
                    v => string.IsNullOrWhiteSpace(v) ? false : v == "S" ? true : false);

            // The column is a nullable decimal. True is written as 1 and false as 0, and on read
            // any non-zero amount, such as 2.5, counts as true.
            builder.Property(d => d.FretePorPeso)
                .HasColumnName("FretePorPeso")
                .HasConversion<decimal?>(
                    v => v ?? false ? 1M : 0,
                    v => (v ?? 0) != 0);

            builder.Property(d => d.ValorPedido)
                .HasColumnName("ValPed");
            builder.Property(d => d.DataPrimeiroPagamento)
                .HasColumnName("DTPriPag");
            // The column is a byte. True is written as 1 and false as 0, and on read only an exact
            // 1 is true, so a stored 2 reads back as false. TransportadorSimplesNacional below
            // follows the same rule.
            builder.Property(d => d.FornecedorSimplesNacional)
                .HasColumnName("FornecedorSimples")
                .HasConversion(to => (byte)(to ? 1 : 0),
                               from => from == 1);

            builder.Property(d => d.TransportadorSimplesNacional)
                .HasColumnName("TransportadorSimples")
                .HasConversion(to => (byte)(to ? 1 : 0),
                               from => from == 1);

        }
    }
}
