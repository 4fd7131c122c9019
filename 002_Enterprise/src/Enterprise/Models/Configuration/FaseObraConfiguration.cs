/*
 * Maps the FaseObra entity onto the FaseObra table with Id as the key, and maps the name and an
 * inactive flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class FaseObraConfiguration : IEntityTypeConfiguration<FaseObra>
    {
        public void Configure(EntityTypeBuilder<FaseObra> builder)
        {
            builder.ToTable("FaseObra")
                   .HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("Id");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            // Inativo is stored as an int: true writes 1 and false writes 0, and on reading only 1
            // gives true, so any other number loads as false.
            builder.Property(d => d.Inativo)
                        .HasColumnName("Inativo")
                        .HasConversion(v => v ? 1 : 0, v => v == 1);
        }
    }
}
