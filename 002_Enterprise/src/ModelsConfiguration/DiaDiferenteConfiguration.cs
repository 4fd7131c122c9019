/*
 * Maps the DiaDiferente entity to its table and stores its type enum as an int. Each row is linked
 * to one Calendario through RCalendario.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class DiaDiferenteConfiguration : IEntityTypeConfiguration<DiaDiferente>
{
    public void Configure(EntityTypeBuilder<DiaDiferente> builder)
    {
        builder.ToTable("DiaDiferente")
            .HasKey(p => p.Oid);

        builder.Property(p => p.Oid)
            .HasColumnName("Oid");
        // The enum is stored as its integer value, so reordering or renumbering TipoDiaDiferente
        // members changes how existing rows read back.
        builder.Property(p => p.TipoOid)
            .HasColumnName("RTipo")
            .HasConversion(to => (int)to, from => (TipoDiaDiferente)from);
        builder.Property(p => p.CalendarioOid)
            .HasColumnName("RCalendario");
        builder.Property(p => p.Nome)
            .HasColumnName("Nome");
        builder.Property(p => p.Data)
            .HasColumnName("Data");

        // One Calendario owns many DiasDiferentes, joined on CalendarioOid.
        builder.HasOne(p => p.Calendario)
            .WithMany(p => p.DiasDiferentes)
            .HasForeignKey(p => p.CalendarioOid);
    }
}
