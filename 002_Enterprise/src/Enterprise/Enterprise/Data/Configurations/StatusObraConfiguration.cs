/*
 * Maps StatusObra onto the StatusObra table keyed by Id, stores Nome as varchar and converts the
 * Inativo flag to an integer column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
  public class StatusObraConfiguration : IEntityTypeConfiguration<StatusObra>
  {
    public void Configure(EntityTypeBuilder<StatusObra> builder)
    {
      builder.ToTable("StatusObra").HasKey(d => d.Id);
      builder.Property(d => d.Id).HasColumnName("Id");
      builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
      // True is written as 1 and false as 0; on read only exactly 1 gives true, so a stored 2
      // reads as false.
      builder.Property(d => d.Inativo).HasColumnName("Inativo")
           .HasConversion(
               v => v ? 1 : 0,
               v => v == 1
           );
    }
  }
}
