/*
 * Maps the FretePesoOuCubagem entity to its table for EF Core. It only renames each property to
 * its upper-case column, so types, lengths and key generation follow EF conventions.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class FretePesoOuCubagemConfiguration : IEntityTypeConfiguration<FretePesoOuCubagem>
    {
        public void Configure(EntityTypeBuilder<FretePesoOuCubagem> builder)
        {
            builder.ToTable("FretePesoOuCubagem")
                .HasKey(i => i.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.IdTipoFrete).HasColumnName("IDTIPOFRETE");
            builder.Property(d => d.MetodoCalculo).HasColumnName("METODOCALCULO");
            builder.Property(d => d.Inativo).HasColumnName("INATIVO");
            builder.Property(d => d.AtualizadoEm).HasColumnName("ATUALIZADOEM");
            // Usuario is stored in the RUSUARIO column, not in a column of its own name.
            builder.Property(d => d.Usuario).HasColumnName("RUSUARIO");
        }
    }
}
