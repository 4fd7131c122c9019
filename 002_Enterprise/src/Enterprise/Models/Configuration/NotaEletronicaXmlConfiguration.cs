/*
 * Maps NotaEletronicaXml to the NOTA_ELETRONICA_XML table for EF Core, keyed by the order number.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class NotaEletronicaXmlConfiguration : IEntityTypeConfiguration<NotaEletronicaXml>
{
    public void Configure(EntityTypeBuilder<NotaEletronicaXml> builder)
    {
        // Because NumeroOrdem is the whole key, the model allows at most one XML row per order
        // number, whatever its TipoXml.
        builder.ToTable("NOTA_ELETRONICA_XML").HasKey(n => n.NumeroOrdem);
        builder.Property(n => n.NumeroOrdem).HasColumnName("numord");
        builder.Property(n => n.ArquivoXml).HasColumnName("ARQ_XML");
        builder.Property(n => n.TipoXml).HasColumnName("TipoXml");
    }
}
