/*
 * Maps RelacionaObraDestinoImovel as a join table between Obra and DestinoImovel. The two ids form
 * the key, so each pairing appears at most once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaObraDestinoImovelConfiguration : IEntityTypeConfiguration<RelacionaObraDestinoImovel>
{
    public void Configure(EntityTypeBuilder<RelacionaObraDestinoImovel> builder)
    {
        builder.ToTable("RelacionaObraDestinoImovel").HasKey(r => new { ObraId = r.ObraId, DestinoImovelId = r.DestinoImovelId });

        builder.Property(d => d.DestinoImovelId).HasColumnName("IdDestinoImovel");
        builder.Property(d => d.ObraId).HasColumnName("IdObra");

        // Each side is one-to-many from the join row, so the collections on Obra and DestinoImovel
        // hold join rows, not the other entity.
        builder.HasOne(od => od.Obra).WithMany(o => o.RelacionamentoObrasDestinoImoveis).HasForeignKey(od => od.ObraId);
        builder.HasOne(od => od.DestinoImovel).WithMany(o => o.ObrasDestinoImoveis).HasForeignKey(od => od.DestinoImovelId);
    }
}
