/*
 * Maps each coupon-usage row to the CUPOMDESCONTO_CONTROLE table, renaming properties to the
 * legacy column names. Each row ties one coupon to the customer, sales order, invoice and
 * e-commerce order number it was used with, plus the discount granted. Three foreign keys are
 * wired: one to the coupon, one to the order and one to the invoice.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Gerencia o controle da utilização de um cupom em um pedido ou nota fiscal
/// </summary>
public class CupomDescontoControleConfiguration : IEntityTypeConfiguration<CupomDescontoControle>
{
    public void Configure(EntityTypeBuilder<CupomDescontoControle> builder)
    {
        // Nome da tabela
        builder.ToTable("CUPOMDESCONTO_CONTROLE")
            // Chave primária
            .HasKey(p => p.Id);
        // Colunas
        builder.Property(p => p.Id)
            .HasColumnName("ID");
        builder.Property(p => p.IdCupomDesconto)
            .HasColumnName("IdCupomDesconto");
        builder.Property(p => p.OidCliente)
            .HasColumnName("OidCliente");
        builder.Property(p => p.NumeroPedido)
            .HasColumnName("Numped");
        builder.Property(p => p.NumeroOrdem)
            .HasColumnName("Numord");
        builder.Property(p => p.NumeroPedidoECommerce)
            .HasColumnName("NumPedEcommerce");
        // Precision 15 with scale 2 keeps two decimal places and at most 13 integer digits, so the
        // largest value that fits is 9999999999999.99.
        builder.Property(p => p.ValorDesconto)
            .HasColumnName("ValorDesconto")
            .HasPrecision(15, 2);
        builder.Property(p => p.AtualizadoEm)
            .HasColumnName("AtualizadoEm");

        // Relacionamento
        builder.HasOne<CupomDesconto>(c => c.CupomDesconto)
            .WithMany(p => p.Controles)
            .HasForeignKey(c => c.IdCupomDesconto);
        // The order and invoice links use WithMany() with no navigation, so Pedido and
        // NotaFiscalSaida do not list their usage rows. NumeroPedidoECommerce gets no relationship
        // and stays a plain value.
        builder.HasOne<Pedido>(c => c.Pedido)
            .WithMany()
            .HasForeignKey(c => c.NumeroPedido);
        builder.HasOne<NotaFiscalSaida>(c => c.NotaFiscalSaida)
            .WithMany()
            .HasForeignKey(c => c.NumeroOrdem);
    }
}
