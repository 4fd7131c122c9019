/*
 * Maps loads to the Carga table keyed by NUMEROLISTA and converts the printed-load-map flag
 * between a boolean property and a numeric column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class CargaConfiguration : IEntityTypeConfiguration<Carga>
    {
        public void Configure(EntityTypeBuilder<Carga> builder)
        {
            builder.ToTable("Carga")
                .HasKey(a => a.NumeroLista);
            builder.Property(a => a.CodigoTransportadora).HasColumnName("CODTRAN");
            builder.Property(a => a.NumeroLista).HasColumnName("NUMEROLISTA");
            builder.Property(a => a.Placa).HasColumnName("PLACA");
            builder.Property(a => a.NomeMotorista).HasColumnName("NomeMotorista");

            // Writing turns true into 1 and false into 0; reading treats any non-zero value as
            // true, so a stored 2 also reads back as true.
            builder.Property(d => d.ImprimiuMapaCarga).HasColumnName("ImprimiuMapaCarga")
            .HasConversion(
                v => v.Equals(true) ? (decimal?)1 : (decimal?)0,
                v => v != 0
            );

        }
    }
}
