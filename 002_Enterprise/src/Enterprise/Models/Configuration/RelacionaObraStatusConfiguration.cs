/*
 * Maps the RelacionaObraStatus link entity onto its table for Entity Framework Core, joining Obra
 * rows to Status rows. Configure declares the key and column names first, then the two one-to-many
 * relationships that together make a many-to-many between Obra and Status.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class RelacionaObraStatusConfiguration: IEntityTypeConfiguration<RelacionaObraStatus>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RelacionaObraStatus> builder)
        {
            // The composite key pairs ObraId with StatusId, so a given obra and status can be
            // linked only once and a duplicate pair is rejected.
            builder.ToTable("RelacionaObraStatus")
                .HasKey(r => new { r.ObraId, r.StatusId });

            builder.Property(d => d.StatusId).HasColumnName("IdStatus");
            builder.Property(d => d.ObraId).HasColumnName("IdObra");

            // Each link row belongs to one Obra and one Status, and both sides see the links
            // through RelacionamentoObrasStatus.
            builder
                .HasOne(oi => oi.Obra)
                .WithMany(o => o.RelacionamentoObrasStatus)
                .HasForeignKey(oi => oi.ObraId);

            builder
                .HasOne(oi => oi.Status)
                .WithMany(o => o.RelacionamentoObrasStatus)
                .HasForeignKey(oi => oi.StatusId);



        }
    }
}
