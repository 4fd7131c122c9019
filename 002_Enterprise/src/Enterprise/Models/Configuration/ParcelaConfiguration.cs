/*
 * Maps the Parcela entity onto the PARCELA table for Entity Framework Core, keyed by OID, renaming
 * every property's column and storing three numeric properties as double through value converters.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ParcelaConfiguration : IEntityTypeConfiguration<Parcela>
    {
        public void Configure(EntityTypeBuilder<Parcela> builder)
        {
            builder.ToTable("PARCELA").HasKey(d => d.Oid);
            builder.Property(d => d.Oid).HasColumnName("OID");
            builder.Property(d => d.TipoOid).HasColumnName("RTIPO");
            builder.Property(d => d.DatabaseOid).HasColumnName("RDATABASE");
            builder.Property(d => d.DeslocamentoOid).HasColumnName("RDESLOCAMENTO");
            builder.Property(d => d.TipoDeDiasOid).HasColumnName("RTIPODEDIAS");
            builder.Property(d => d.FormaDePagarOid).HasColumnName("RFORMADEPAGAR");
            // Values at or below zero are saved as 0.0, so -3 and 0 both reach DIAS as 0; on read,
            // Convert.ToInt32 rounds the double to the nearest integer.
            builder.Property(d => d.NumeroDeDias).HasColumnName("DIAS").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToInt32(v));
            builder.Property(d => d.Ordem).HasColumnName("ORDEM").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToInt32(v));
            // Percentual is saved as double, so decimal precision beyond a double's is lost before
            // Convert.ToDecimal restores it.
            builder.Property(d => d.Percentual).HasColumnName("PERCENTUAL").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
        }
    }
}
