/*
 * Maps the TPO entity onto the TPO table, where flags and counters are held as floating-point
 * numbers. Value converters turn them into the entity's bool and integer values when reading and
 * back into doubles when writing.
 */
using System;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TpoConfiguration : IEntityTypeConfiguration<TPO>
    {
        public void Configure(EntityTypeBuilder<TPO> builder)
        {
            builder.ToTable("TPO");

            builder.Property(d => d.HierarquiaMascara)
                .HasColumnName("HIERARQUIAMASCARA");

            builder.Property(d => d.HierarquiaNumero)
                .HasColumnName("HIERARQUIANUMERO");

            // The flag is written as 1.0 or 0.0, and on reading any nonzero value counts as true,
            // so a stored 2.0 or -1.0 loads as true.
            builder.Property(d => d.AceitaLancamento)
                .HasColumnName("ACEITALANCAMENTO")
                .HasConversion(
                    v => v ? 1 : Convert.ToDouble(0),
                    v => v != Convert.ToDouble(0));

            // On writing, a level of zero or less is stored as 0. On reading, a positive value
            // goes through Convert.ToInt32, which rounds to the nearest integer with ties to even:
            // 3.7 loads as 4, 2.5 as 2, and -5.0 as 0.
            builder.Property(d => d.Nivel)
                .HasColumnName("NIVEL")
                .HasConversion(
                    v => v > Convert.ToDouble(0) ? Convert.ToDouble(v) : Convert.ToDouble(0),
                    v => (v > (Convert.ToDouble(0)) ? Convert.ToInt32(v) : 0));

            // Uses the same clamp-and-round conversion as Nivel, so a negative maximum number of
            // divisions is saved as 0 and a stored 1.5 loads as 2.
            builder.Property(d => d.MaximoDeDivisoes)
                .HasColumnName("MAXIMODEDIVISOES")
                .HasConversion(
                    v => v > Convert.ToDouble(0) ? Convert.ToDouble(v) : Convert.ToDouble(0),
                    v => (v > (Convert.ToDouble(0)) ? Convert.ToInt32(v) : 0));
        }
    }
}
