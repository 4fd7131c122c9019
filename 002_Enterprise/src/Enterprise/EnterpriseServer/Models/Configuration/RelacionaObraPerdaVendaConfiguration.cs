/*
 * Maps RelacionaObraPerdaVenda, which records a lost-sale reason for a project at a given phase.
 * It is keyed by obra, reason code and phase, and links to Obra, FaseObra and the reason entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaObraPerdaVendaConfiguration : IEntityTypeConfiguration<RelacionaObraPerdaVenda>
{
    public void Configure(EntityTypeBuilder<RelacionaObraPerdaVenda> builder)
    {
        // One project can record the same reason under several phases, for example (4, 10, 1) and
        // (4, 10, 2).
        builder.ToTable("RelacionaObraPerdaVenda").HasKey(r => new { r.ObraId, r.CodigoMotivoPerdaVenda, r.IdFase });

        builder.Property(d => d.ObraId).HasColumnName("IdObra");
        builder.Property(d => d.CodigoMotivoPerdaVenda).HasColumnName("CodigoMotivoPerdaVenda");
        builder.Property(d => d.IdFase).HasColumnName("IdFase");

        builder.HasOne(oi => oi.Obra).WithMany(o => o.RelacionamentoObrasMotivosPerdaVenda).HasForeignKey(oi => oi.ObraId);
        builder.HasOne(oi => oi.FaseObra).WithMany(o => o.RelacionamentoObrasMotivosPerdaVenda).HasForeignKey(oi => oi.IdFase);
        // The reason is reached through CodigoMotivoPerdaVenda, which is part of the key.
        builder.HasOne(oi => oi.Motivo).WithMany(o => o.ObrasMotivos).HasForeignKey(oi => oi.CodigoMotivoPerdaVenda);
    }
}
