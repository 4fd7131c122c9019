/*
 * Maps the CUPOMDESCONTO_FILIAL table, where each row names one branch in which a coupon may be
 * used. A coupon valid in three branches therefore has three rows sharing the same
 * IdCupomDesconto.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Gerencia a validade de cupons de desconto para filiais específicas
/// </summary>
public class CupomDescontoFilialConfiguration : IEntityTypeConfiguration<CupomDescontoFilial>
{
    public void Configure(EntityTypeBuilder<CupomDescontoFilial> builder)
    {
        // Nome da tabela
        builder.ToTable("CUPOMDESCONTO_FILIAL")
            // Chave primária
            .HasKey(p => p.Id);
        // Colunas
        builder.Property(p => p.Id)
            .HasColumnName("ID");
        builder.Property(p => p.IdCupomDesconto)
            .HasColumnName("IdCupomDesconto");
        // No navigation or foreign key is configured for the branch code, so in this model it is
        // only a varchar value.
        builder.Property(p => p.CodigoFilial)
            .HasColumnName("FILIAL")
            .HasColumnType("varchar");

        // Relacionamento
        builder.HasOne<CupomDesconto>(c => c.CupomDesconto)
            .WithMany(p => p.FilaisCupom)
            .HasForeignKey(c => c.IdCupomDesconto);
    }
}
