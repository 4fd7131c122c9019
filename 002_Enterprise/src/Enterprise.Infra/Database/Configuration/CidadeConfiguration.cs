/*
 * Maps Cidade to CIDADE, linking each city to a Provincia via RPROVINCIA.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;
public class CidadeConfiguration : IEntityTypeConfiguration<Cidade>
{
    public void Configure(EntityTypeBuilder<Cidade> builder)
    {
        builder.ToTable("CIDADE");

        builder.Property(c => c.DDD)
            .HasColumnName("DDD");

        builder.Property(c => c.ProvinciaOid)
            .HasColumnName("RPROVINCIA");

        // Both sides share one relationship, so a Provincia's Cidades and a Cidade's Provincia are
        // resolved through the same ProvinciaOid value.
        builder.HasOne(c => c.Provincia)
            .WithMany(p => p.Cidades)
            .HasForeignKey(c => c.ProvinciaOid);
    }
}
