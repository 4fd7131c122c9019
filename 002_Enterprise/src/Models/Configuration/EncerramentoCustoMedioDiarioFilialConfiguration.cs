/*
 * Maps per-branch daily average costs to table ITFILCMEST_DIA, keyed by a surrogate Id. The cost
 * and tax columns match the monthly mapping in EncerramentoMensalCustoMedioFilialConfiguration in
 * both name and precision, and there is no deposit column. When one of the two mappings changes,
 * the other needs the same change to keep them aligned.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EncerramentoCustoMedioDiarioFilialConfiguration: IEntityTypeConfiguration<EncerramentoCustoMedioDiarioFilial>
{
    public void Configure(EntityTypeBuilder<EncerramentoCustoMedioDiarioFilial> builder)
    {
        builder.ToTable("ITFILCMEST_DIA").HasKey(d => new { d.Id });

        builder.Property(d => d.Id).HasColumnName("ID");
        builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.Data).HasColumnName("DATA");
        // Precision 15,5 allows ten integer digits and five decimals, so the largest value that
        // can be stored is 9999999999.99999.
        builder.Property(d => d.CustoMedioUnitario).HasColumnName("CUSTMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.IcmsMedioUnitario).HasColumnName("ICMMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.CustoMedioUnitarioSegundaMoeda).HasColumnName("CMED2MOE").HasPrecision(17, 5);
        builder.Property(d => d.SaldoEstoque).HasColumnName("SALDOCUST").HasPrecision(18, 3);
        builder.Property(d => d.CreditoIcmsMedio).HasColumnName("CREDICMSMEDIO").HasPrecision(15, 5);
        // ST and base ST use precision 20,5, which leaves fifteen integer digits, more than the
        // 15,5 columns allow.
        builder.Property(d => d.STMedia).HasColumnName("STMEDIA").HasPrecision(20, 5);
        builder.Property(d => d.PISMedio).HasColumnName("PISMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.COFINSMedio).HasColumnName("COFINSMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.BaseSTMedia).HasColumnName("BASESTMEDIA").HasPrecision(20, 5);
        builder.Property(d => d.ICMSOperacaoMedio).HasColumnName("ICMSOPMEDIO").HasPrecision(15, 5);
    }
}
