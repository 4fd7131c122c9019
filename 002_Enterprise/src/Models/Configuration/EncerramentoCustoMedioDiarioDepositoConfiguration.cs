/*
 * Maps per-deposit daily stock balances to table ITDEPCMEST_DIA with a surrogate Id key. Branch,
 * product, deposit and date are plain columns, so nothing in this mapping stops two rows from
 * sharing the same combination.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EncerramentoCustoMedioDiarioDepositoConfiguration: IEntityTypeConfiguration<EncerramentoCustoMedioDiarioDeposito>
{
    public void Configure(EntityTypeBuilder<EncerramentoCustoMedioDiarioDeposito> builder)
    {
        builder.ToTable("ITDEPCMEST_DIA").HasKey(d => new {d.Id});

        builder.Property(d => d.Id).HasColumnName("ID");
        builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.CodigoDeposito).HasColumnName("DEPOSITO");
        builder.Property(d => d.Data).HasColumnName("DATA");
        // Precision 18,3 allows 15 integer digits and 3 decimals, so a balance such as 12.3456
        // cannot be stored with all four decimal places.
        builder.Property(d => d.SaldoEstoque).HasColumnName("SALDOCUST").HasPrecision(18, 3);
    }
}
