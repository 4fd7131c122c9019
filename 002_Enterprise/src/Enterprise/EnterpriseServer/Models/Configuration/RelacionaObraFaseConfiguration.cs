/*
 * Maps RelacionaObraFase, which links an Obra to a FaseObra and carries a DataReferencia. It is
 * keyed by the two ids, so a project holds each phase at most once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaObraFaseConfiguration : IEntityTypeConfiguration<RelacionaObraFase>
{
    public void Configure(EntityTypeBuilder<RelacionaObraFase> builder)
    {
        builder.ToTable("RelacionaObraFase").HasKey(r => new { ObraId = r.ObraId, FaseObraId = r.FaseObraId });

        builder.Property(d => d.FaseObraId).HasColumnName("IdFase");
        builder.Property(d => d.ObraId).HasColumnName("IdObra");
        builder.Property(d => d.DataReferencia).HasColumnName("DataReferencia");

        // The foreign keys are also key columns and cannot be null, so both relationships are
        // required.
        builder.HasOne(od => od.Obra).WithMany(o => o.RelacionamentoObrasFases).HasForeignKey(od => od.ObraId);
        builder.HasOne(od => od.FaseObra).WithMany(o => o.ObrasFases).HasForeignKey(od => od.FaseObraId);
    }
}
