/*
 * Maps daily average-cost closing records to table ENCERRAMENTO_CMEDIODIARIO, keyed by Id alone,
 * and gives each property an explicit column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EncerramentoCustoMedioDiarioConfiguration: IEntityTypeConfiguration<EncerramentoCustoMedioDiario>
{
    public void Configure(EntityTypeBuilder<EncerramentoCustoMedioDiario> builder)
    {
        builder.ToTable("ENCERRAMENTO_CMEDIODIARIO").HasKey(d => new { d.Id });
        builder.Property(d => d.Id).HasColumnName("ID");
        // Observacao is typed as non-Unicode varchar, while the other columns keep the provider's
        // default types.
        builder.Property(d => d.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
        builder.Property(d => d.DataEncerramento).HasColumnName("DATAENC");
    }
}
