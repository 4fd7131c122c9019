/*
 * Maps Historico to the HISTORICO table, where only Texto is configured explicitly, as varchar,
 * and the other properties follow EF Core conventions.
 */
namespace Enterprise.Models.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoConfiguration : IEntityTypeConfiguration<Historico>
{
    public void Configure(EntityTypeBuilder<Historico> builder)
    {
        builder.ToTable("HISTORICO");
        builder.Property(c => c.Texto).HasColumnName("Texto").HasColumnType("varchar");
    }
}
