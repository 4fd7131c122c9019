/*
 * Maps Provincia onto the PROVINCIA table and binds Sigla to SIGLA. Its other properties keep EF
 * Core's conventional column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ProvinciaConfiguration : IEntityTypeConfiguration<Provincia>
{
    public void Configure(EntityTypeBuilder<Provincia> builder)
    {
        builder.ToTable("PROVINCIA");
        builder.Property(p => p.Sigla).HasColumnName("SIGLA");
    }
}
