/*
 * Maps ChaveUnica to its table, keyed by the Descricao text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;
public class ChaveUnicaConfiguration : IEntityTypeConfiguration<ChaveUnica>
{
    public void Configure(EntityTypeBuilder<ChaveUnica> builder)
    {
        // Descricao, not Oid, is the key, so EF Core tracks one instance per description; OID is a
        // plain column.
        builder.ToTable("ChaveUnica")
            .HasKey(d => d.Descricao);

        builder.Property(d => d.Oid)
            .HasColumnName("OID");

        builder.Property(d => d.Descricao)
            .HasColumnName("DESCRICAO")
            .HasColumnType("varchar");
    }
}
