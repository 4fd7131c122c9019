/*
 * Maps monthly per-branch average-cost closings to table ITFILCMEST. Unlike the daily tables,
 * there is no surrogate Id: a row is identified by year, month, branch and product together, so a
 * product has at most one row per branch per month. Year and month are ints in the model but are
 * converted to 16-bit integers for storage.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EncerramentoMensalCustoMedioFilialConfiguration: IEntityTypeConfiguration<EncerramentoMensalCustoMedioFilial>
{
    public void Configure(EntityTypeBuilder<EncerramentoMensalCustoMedioFilial> builder)
    {
        builder.ToTable("ITFILCMEST").HasKey(d => new {d.Ano, d.Mes, d.CodigoFilial, d.CodigoProduto});

        builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.CustoMedioUnitario).HasColumnName("CUSTMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.IcmsMedioUnitario).HasColumnName("ICMMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.CustoMedioUnitarioSegundaMoeda).HasColumnName("CMED2MOE").HasPrecision(17, 5);
        builder.Property(d => d.SaldoEstoque).HasColumnName("SALDOCUST").HasPrecision(18, 3);
        builder.Property(d => d.CreditoIcmsMedio).HasColumnName("CREDICMSMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.STMedia).HasColumnName("STMEDIA").HasPrecision(20, 5);
        builder.Property(d => d.PISMedio).HasColumnName("PISMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.COFINSMedio).HasColumnName("COFINSMEDIO").HasPrecision(15, 5);
        builder.Property(d => d.BaseSTMedia).HasColumnName("BASESTMEDIA").HasPrecision(20, 5);
        builder.Property(d => d.ICMSOperacaoMedio).HasColumnName("ICMSOPMEDIO").HasPrecision(15, 5);
        // Convert.ToInt16 throws OverflowException for values outside -32768 to 32767, so a month
        // or year such as 40000 fails when saved. When read, the short is widened back to int.
        builder.Property(d => d.Mes).HasColumnName("MES")
            .HasConversion(v => Convert.ToInt16(v), v => Convert.ToInt32(v));
        builder.Property(d => d.Ano).HasColumnName("ANO")
            .HasConversion(v => Convert.ToInt16(v), v => Convert.ToInt32(v));
    }
}
