using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Entidade DescendenciaTpo está relacionada com a entidade Descendencia
/// </summary>
public class DescendenciaTpoConfiguration : IEntityTypeConfiguration<DescendenciaTpo>
{
    /// <summary>
    /// The key (TpoInferior, TpoSuperior) allows one row per pair. Nivel is stored once for each
    /// pair.
    /// </summary>
    public void Configure(EntityTypeBuilder<DescendenciaTpo> builder)
    {
        // Nome da tabela
        builder.ToTable("DESCENDENCIATPO")
            // Chave primária 
            .HasKey(d => new { d.TpoInferior, d.TpoSuperior });
        // Colunas
        builder.Property(d => d.Nivel)
            .HasColumnName("NIVEL");
        // No relationships are configured, so RSUPER and RSUB are plain values in this model.
        builder.Property(d => d.TpoSuperior)
            .HasColumnName("RSUPER");
        builder.Property(d => d.TpoInferior)
            .HasColumnName("RSUB");
    }
}
