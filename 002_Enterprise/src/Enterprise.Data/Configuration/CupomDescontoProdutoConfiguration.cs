/*
 * Maps the CUPOMDESCONTO_PRODUTO table, with one row for each product a coupon applies to. Each
 * row links to the coupon through IdCupomDesconto and to the product through its varchar product
 * code.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Gerencia a validade de cupons de desconto para produtos específicos
/// </summary>
public class CupomDescontoProdutoConfiguration : IEntityTypeConfiguration<CupomDescontoProduto>
{
    public void Configure(EntityTypeBuilder<CupomDescontoProduto> builder)
    {
        // Nome da tabela
        builder.ToTable("CUPOMDESCONTO_PRODUTO")
            // Chave primária
            .HasKey(p => p.Id);
        // Colunas
        builder.Property(p => p.Id)
            .HasColumnName("ID");
        builder.Property(p => p.IdCupomDesconto)
            .HasColumnName("IdCupomDesconto");
        builder.Property(p => p.CodigoProduto)
            .HasColumnName("CodPro")
            .HasColumnType("varchar");

        // Relacionamento
        builder.HasOne<CupomDesconto>(c => c.CupomDesconto)
            .WithMany(p => p.ProdutosCupom)
            .HasForeignKey(c => c.IdCupomDesconto);
        // CodigoProduto doubles as the foreign key to Produto, so its value must match Produto's
        // primary key. WithMany() leaves Produto without a collection of these coupon rows.
        builder.HasOne<Produto>(c => c.Produto)
            .WithMany()
            .HasForeignKey(c => c.CodigoProduto);
    }
}
