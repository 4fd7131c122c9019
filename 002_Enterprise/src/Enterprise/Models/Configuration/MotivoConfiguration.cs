/*
 * Maps reasons onto table MotivosCad, whose key column is named Motivo and holds the entity's
 * Codigo.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class MotivoConfiguration : IEntityTypeConfiguration<Motivo>
    {
        public void Configure(EntityTypeBuilder<Motivo> builder)
        {
            builder.ToTable("MotivosCad")
                   .HasKey(d => d.Codigo);
            builder.Property(d => d.Codigo)
                   .HasColumnName("Motivo");
            // Nome is stored as non-Unicode varchar in column NOME.
            builder.Property(d => d.Nome)
                   .HasColumnName("NOME")
                   .HasColumnType("varchar");

        }
    }
}
