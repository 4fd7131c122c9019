/*
 * Maps the RelacionaObraTecnico link entity onto its table for Entity Framework Core, joining Obra
 * rows to Tecnico rows. After the key and column names, two one-to-many relationships form a
 * many-to-many between Obra and Tecnico.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class RelacionaObraTecnicoConfiguration: IEntityTypeConfiguration<RelacionaObraTecnico>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RelacionaObraTecnico> builder)
        {
            // The key combines ObraId and TecnicoOid, so the same technician can be attached to an
            // obra only once.
            builder.ToTable("RelacionaObraTecnico")
                .HasKey(r => new { r.ObraId, r.TecnicoOid });

            builder.Property(d => d.TecnicoOid).HasColumnName("OidTecnico");
            builder.Property(d => d.ObraId).HasColumnName("IdObra");

            // Both navigations point back through RelacionamentoObrasTecnicos, whose foreign keys
            // are the two key columns.
            builder
                .HasOne(oi => oi.Obra)
                .WithMany(o => o.RelacionamentoObrasTecnicos)
                .HasForeignKey(oi => oi.ObraId);

            builder
                .HasOne(oi => oi.Tecnico)
                .WithMany(o => o.RelacionamentoObrasTecnicos)
                .HasForeignKey(oi => oi.TecnicoOid);



        }
    }
}
