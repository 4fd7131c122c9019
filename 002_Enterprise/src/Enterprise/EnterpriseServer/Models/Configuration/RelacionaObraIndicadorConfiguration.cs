/*
 * Maps RelacionaObraIndicador as a join between Obra and a referring professional. It is keyed by
 * the obra id and the professional's Oid, so each professional is linked to a given project once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaObraIndicadorConfiguration : IEntityTypeConfiguration<RelacionaObraIndicador>
{
    public void Configure(EntityTypeBuilder<RelacionaObraIndicador> builder)
    {
        builder.ToTable("RelacionaObraIndicador").HasKey(r => new { ObraId = r.ObraId, ProfissionalIndicadorOid = r.ProfissionalIndicadorOid });

        builder.Property(d => d.ProfissionalIndicadorOid).HasColumnName("OidProfissionalIndicador");
        builder.Property(d => d.ObraId).HasColumnName("IdObra");

        // Both navigation collections, on Obra and on ProfissionalIndicador, list these join rows.
        builder.HasOne(oi => oi.Obra).WithMany(o => o.RelacionamentoObrasIndicadores).HasForeignKey(oi => oi.ObraId);
        builder.HasOne(oi => oi.ProfissionalIndicador).WithMany(o => o.ObrasIndicadores).HasForeignKey(oi => oi.ProfissionalIndicadorOid);
    }
}
