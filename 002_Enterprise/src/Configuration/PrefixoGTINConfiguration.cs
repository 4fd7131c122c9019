/*
 * Maps the PrefixoGTIN entity to the GTIN_PREFIXO table for Entity Framework Core, pairing each
 * property with its column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PrefixoGTINConfiguration : IEntityTypeConfiguration<PrefixoGTIN>
    {
        public void Configure(EntityTypeBuilder<PrefixoGTIN> builder)
        {
            // HasKey makes Id the primary key, so EF Core tracks and updates rows by it.
            builder.ToTable("GTIN_PREFIXO")
                .HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("Id");
            builder.Property(d => d.PrefixoInicial).HasColumnName("PREFIXOINICIAL");
            builder.Property(d => d.PrefixoFinal).HasColumnName("PREFIXOFINAL");
        }
    }
}
