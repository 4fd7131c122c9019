/*
 * Maps DestinoImovel to the DestinoImovel table with Id as key, and stores the Inativo flag as an
 * integer column instead of a boolean.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class DestinoImovelConfiguration : IEntityTypeConfiguration<DestinoImovel>
    {
        public void Configure(EntityTypeBuilder<DestinoImovel> builder)
        {
            builder.ToTable("DestinoImovel").HasKey(d => d.Id);
            
            builder.Property(d => d.Id).HasColumnName("Id");
            builder.Property(d => d.Nome).HasColumnType("varchar").HasColumnName("NOME");
            // True is written as 1 and false as 0. On read only exactly 1 gives true, so a stored
            // 2 or -1 comes back false.
            builder.Property(d => d.Inativo)
                .HasColumnName("Inativo")
                .HasConversion(
                    v => v ? 1 : 0,
                    v => v == 1);
        }
    }
}
