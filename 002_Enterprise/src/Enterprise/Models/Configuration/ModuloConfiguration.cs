/*
 * Maps modules onto table Modulo in schema web, keyed by Codigo. NOME is stored as non-Unicode
 * varchar, and the other columns are named after their properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ModuloConfiguration : IEntityTypeConfiguration<Modulo>
    {
        public void Configure(EntityTypeBuilder<Modulo> builder)
        {
            // Codigo alone identifies a module row.
            builder.ToTable("Modulo", "web")
                .HasKey(a => a.Codigo);

            builder.Property(a => a.Codigo)
                .HasColumnName("Codigo");

            builder.Property(a => a.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");

            builder.Property(a => a.Descricao)
                .HasColumnName("Descricao");

            builder.Property(a => a.NomeApresentacao)
               .HasColumnName("NomeApresentacao");
        }
    }
}
