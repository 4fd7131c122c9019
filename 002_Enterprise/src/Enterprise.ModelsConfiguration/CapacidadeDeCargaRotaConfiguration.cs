/*
 * Maps the CAPACIDADECARGA_ROTA link table, one row per pair of capacity record and route code.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class CapacidadeDeCargaRotaConfiguration : IEntityTypeConfiguration<CapacidadeDeCargaRota>
{
    public void Configure(EntityTypeBuilder<CapacidadeDeCargaRota> builder)
    {
        // With this composite key, the same pair can't appear twice, and EF tracks each row by
        // both values together.
        builder.ToTable("CAPACIDADECARGA_ROTA").HasKey(p => new { p.CapacidadeDeCarga, p.CodigoRota });
        builder.Property(e => e.CapacidadeDeCarga).HasColumnName("RCAPACIDADECARGA");
        builder.Property(e => e.CodigoRota).HasColumnName("CODROTE");
    }
}
