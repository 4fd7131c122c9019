/*
 * Maps categories to CATEGORIA as a tree: each row names its parent category through RSUPER and
 * has a set of attributes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CategoriaConfiguration : IEntityTypeConfiguration<Categoria>
    {
        public void Configure(EntityTypeBuilder<Categoria> builder)
        {
            builder.ToTable("CATEGORIA");
            builder.Property(c => c.CategoriaPaiOid).HasColumnName("RSUPER");
            builder.Property(c => c.NomeInterno).HasColumnName("NomeInterno").HasColumnType("varchar");

            builder.HasOne(c => c.CategoriaPai)
                .WithMany()
                .HasForeignKey(c => c.CategoriaPaiOid);

            // No foreign key is given, so EF Core picks the attribute's key column by its own
            // naming conventions.
            builder.HasMany(c => c.Atributos)
                .WithOne(a => a.Categoria);
        }
    }
}
