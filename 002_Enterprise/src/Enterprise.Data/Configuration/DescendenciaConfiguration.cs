/*
 * Maps the category hierarchy table DESCENDENCIA, where each row is one parent-child link between
 * two Categoria rows. RSUPER holds the parent and RSUB the child.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;
/// <summary>
/// Representa a Hieraquia entre as categorias de produtos
/// </summary>
public class DescendenciaConfiguration : IEntityTypeConfiguration<Descendencia>
{
    public void Configure(EntityTypeBuilder<Descendencia> builder)
    {
        // Nome da tabela
        builder.ToTable("DESCENDENCIA")
            // Chave primária 
            .HasKey(d => d.Oid);
        // Colunas
        builder.Property(d => d.Oid)
            .HasColumnName("OID");
        builder.Property(d => d.OidCategoriaSuperior)
            .HasColumnName("RSUPER");
        builder.Property(d => d.OidCategoriaInferior)
            .HasColumnName("RSUB");
        // Relacionamentos
        builder.HasOne<Categoria>(d => d.CategoriaInferior)
            .WithMany()
            .HasForeignKey(d => d.OidCategoriaInferior);
        // Both navigations target Categoria, so each one names its own foreign key. For example, a
        // row with RSUPER 10 and RSUB 25 places category 25 under category 10.
        builder.HasOne<Categoria>(d => d.CategoriaSuperior)
            .WithMany()
            .HasForeignKey(d => d.OidCategoriaSuperior);
    }
}
