/*
 * Maps TipoImovel onto the TipoImovel table keyed by Id, fixes ValorM2's precision, stores the
 * Inativo flag as an integer 1/0 and links each row to a FaseObra through IdFase.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoImovelConfiguration : IEntityTypeConfiguration<TipoImovel>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoImovel> builder)
    {
        builder.ToTable("TipoImovel")
            .HasKey(d => d.Id);

        builder.Property(d => d.Id)
            .HasColumnName("Id");

        builder.Property(d => d.Nome)
            .HasColumnName("NOME")
            .HasColumnType("varchar");

        builder.Property(d => d.IdFase)
            .HasColumnName("IdFase");

        // Precision 15 with scale 2 allows 13 digits before the decimal point and 2 after, so the
        // largest value is 9999999999999.99.
        builder.Property(d =>  d.ValorM2)
            .HasColumnName("ValorM2")
            .HasPrecision(15, 2);

        // Writing stores 1 for true and 0 for false; reading returns true only for 1, so a stored
        // 2 reads as inactive false.
        builder.Property(f => f.Inativo)
            .HasConversion(
            v => v ? 1 : 0,
            v => v == 1)
            .HasColumnName("Inativo");

        // Each TipoImovel has one FaseObra via IdFase; WithMany() has no argument, so FaseObra
        // exposes no collection back to its TipoImovel rows.
        builder.HasOne(od => od.FaseObra)
            .WithMany()
            .HasForeignKey(od => od.IdFase);
    }


}
