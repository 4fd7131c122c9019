using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da entidade <see cref="Moeda"/>
    /// </summary>
    public class MoedaConfiguration : IEntityTypeConfiguration<Moeda>
    {
        /// <summary>
        /// Configuração da entidade <see cref="Moeda"/>
        /// </summary>
        /// <param name="builder"></param>
        public void Configure(EntityTypeBuilder<Moeda> builder)
        {
            builder.ToTable("MOEDA");

            builder.Property(c => c.Simbolo)
                .HasColumnName("SIMBOLO");

            // Stored as double. Zero and negative counts are written as 0, so -2 becomes 0.0 and 3
            // becomes 3.0. On read, Convert.ToInt32 rounds to the nearest even integer, so 2.5
            // reads as 2.
            builder.Property(d => d.CasasDecimais).HasConversion(v => (v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0)), v => Convert.ToInt32(v))
                .HasColumnName("CASASDECIMAIS");
        }
    }
}
