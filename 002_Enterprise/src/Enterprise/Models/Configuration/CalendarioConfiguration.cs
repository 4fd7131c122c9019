/*
 * Maps calendars to the Calendario table and wires two relationships: a parent calendar and a set
 * of day entries.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CalendarioConfiguration : IEntityTypeConfiguration<Calendario>
    {
        public void Configure(EntityTypeBuilder<Calendario> builder)
        {
            builder.ToTable("Calendario");

            builder.Property(c => c.OidCalendarioPai).HasColumnName("RSuper");

            // Self-reference: RSuper holds the parent's key, and WithMany() leaves the parent with
            // no collection of its children.
            builder.HasOne(c => c.CalendarioPai)
                .WithMany()
                .HasForeignKey(c => c.OidCalendarioPai);

            builder.HasMany(p => p.DiasDiferentes)
                .WithOne(p => p.Calendario)
                .HasForeignKey(p => p.CalendarioOid);
        }
    }
}
