/*
 * Maps Utilizacao rows, which link a used item and its unit to a utilised record, onto the
 * Utilizacao table keyed by OID. The quantity is held as a double in the database and exposed as a
 * decimal.
 */
using System;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class UtilizacaoConfiguration : IEntityTypeConfiguration<Utilizacao>
    {
        public void Configure(EntityTypeBuilder<Utilizacao> builder)
        {
            builder.ToTable("Utilizacao")
                .HasKey(d => d.Oid);

            builder.Property(d => d.Oid)
                .HasColumnName("OID");
            
            builder.Property(d => d.UtilizadoOid)
                .HasColumnName("RUTILIZADO");
            
            builder.Property(d => d.UnidadeOid)
                .HasColumnName("RUNIDADE");

            builder.Property(d => d.ItemOid)
                .HasColumnName("RITEM");

            // Quantities of zero or less are written as 0, and reading converts the stored double
            // back to decimal. For example, -2.5 is saved as 0 and loads as 0, while 3.25
            // round-trips as 3.25.
            builder.Property(d => d.Quantidade)
                .HasColumnName("QUANTIDADE")
                .HasConversion(
                    v => v > (decimal)0 ? Convert.ToDouble(v) : Convert.ToDouble(0),
                    v => Convert.ToDecimal(v));

            // Uses RUTILIZADO (UtilizadoOid) as the foreign key to FilialUtilizada. WithMany takes
            // no argument, so the related entity has no collection navigation back to these rows.
            builder.HasOne(c => c.FilialUtilizada)
                .WithMany()
                .HasForeignKey(c => c.UtilizadoOid);
        }
    }
}
