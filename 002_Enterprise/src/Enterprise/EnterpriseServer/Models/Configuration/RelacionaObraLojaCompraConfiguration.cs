/*
 * Maps RelacionaObraLojaCompra, which links an Obra, a purchasing store and a FaseObra. It
 * declares three required one-to-many relationships from the link row, one to each of those
 * entities.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaObraLojaCompraConfiguration : IEntityTypeConfiguration<RelacionaObraLojaCompra>
{
    public void Configure(EntityTypeBuilder<RelacionaObraLojaCompra> builder)
    {
        // With a three-part key, the same project and store may repeat once for each phase; for
        // example, (1, 7, 2) and (1, 7, 3) are distinct rows.
        builder.ToTable("RelacionaObraLojaCompra").HasKey(r => new { r.ObraId, r.LojaCompraOid, r.FaseObraId });

        builder.Property(d => d.LojaCompraOid).HasColumnName("OidLojaCompra");
        builder.Property(d => d.ObraId).HasColumnName("IdObra");
        builder.Property(d => d.FaseObraId).HasColumnName("IdFase");

        // FaseObra and Obra both expose a collection named RelacionamentoObrasLojasCompra that
        // lists these rows.
        builder.HasOne(oi => oi.FaseObra).WithMany(o => o.RelacionamentoObrasLojasCompra).HasForeignKey(oi => oi.FaseObraId);
        builder.HasOne(oi => oi.Obra).WithMany(o => o.RelacionamentoObrasLojasCompra).HasForeignKey(oi => oi.ObraId);
        builder.HasOne(oi => oi.LojaCompra).WithMany(o => o.ObrasLojasCompra).HasForeignKey(oi => oi.LojaCompraOid);
    }
}
