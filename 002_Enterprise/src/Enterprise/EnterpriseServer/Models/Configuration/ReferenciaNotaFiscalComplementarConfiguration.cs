/*
 * Maps ReferenciaNotaFiscalComplementar to the REFERENCIANFCOMPLEMENTAR table, binding its two
 * order-number properties to their columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ReferenciaNotaFiscalComplementarConfiguration : IEntityTypeConfiguration<ReferenciaNotaFiscalComplementar>
{
    public void Configure(EntityTypeBuilder<ReferenciaNotaFiscalComplementar> builder)
    {
        // HasNoKey makes this a keyless entity type, which EF Core can query but does not track
        // for changes.
        builder.ToTable("REFERENCIANFCOMPLEMENTAR").HasNoKey();

        builder.Property(r => r.NumeroOrdemNFE).HasColumnName("NUMORDNFCOMPLEMENTAR");
        builder.Property(r => r.NumeroOrdemNFCE).HasColumnName("NUMORDNFSAIDA");
    }
}
