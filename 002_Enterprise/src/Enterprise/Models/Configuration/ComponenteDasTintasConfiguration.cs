/*
 * Maps the ComponenteDasTintas entity onto the ComponenteFormula table for Entity Framework Core.
 * It names each column explicitly and converts two boolean flags to and from nullable decimal
 * columns. Once this configuration is applied to the model, these rules govern every query and
 * save for the entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComponenteDasTintasConfiguration : IEntityTypeConfiguration<ComponenteDasTintas>
    {
        public void Configure(EntityTypeBuilder<ComponenteDasTintas> builder)
        {
            // CodigoComponente alone is the key, so two rows with the same component code are
            // tracked as one entity.
            builder.ToTable("ComponenteFormula")
                .HasKey(c => c.CodigoComponente);
            builder.Property(c => c.CodigoColecaoExterno).HasColumnName("CODCOLECAOEXTERNO");
            builder.Property(c => c.CodigoComponente).HasColumnName("CODCOMPONENTE");
            builder.Property(c => c.CodigoComponenteExterno).HasColumnName("CODCOMPONENTEEXTERNO");
            builder.Property(c => c.CodigoComponenteExterno2).HasColumnName("CODCOMPONENTEEXTERNO2");
            // On save, true is written as 1 and anything else as 0. On read, a NULL or 0 column
            // gives false and any other value, such as 2, gives true.
            builder.Property(c => c.ExigeFundoLoc)
              .HasColumnName("EXIGEFUNDOLOC")
              .HasConversion<decimal?>(
              v => v == true ? 1m : 0m,
              v => (v ?? 0m) != 0m
              );
            builder.Property(c => c.Indisponivel).HasColumnName("INDISPONIVEL");
            builder.Property(c => c.NomeComponente).HasColumnName("NOMECOMPONENTE");
            builder.Property(c => c.SistemaTintometrico).HasColumnName("SISTEMATINTOMETRICO");
            builder.Property(c => c.TipoComponente).HasColumnName("TIPOCOMPONENTE");
            // Same round trip as ExigeFundoLoc: a stored NULL reads back as false, and the next
            // save writes 0, so this converter never writes NULL.
            builder.Property(c => c.Inativo)
                .HasColumnName("INATIVO")
             .HasConversion<decimal?>(
              v => v == true ? 1m : 0m,
              v => (v ?? 0m) != 0m
              );

            builder.Property(c => c.AtualizadoEm).HasColumnName("ATUALIZADOEM");
        }
    }
}
