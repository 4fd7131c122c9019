/*
 * Maps saved report filters to table Filtro in schema rel, with every column required and the
 * creation and update timestamps defaulted by the database.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class FiltrosRelatoriosConfiguration : IEntityTypeConfiguration<FiltroRelatorio>
{
    public void Configure(EntityTypeBuilder<FiltroRelatorio> builder)
    {
        builder.ToTable("Filtro", "rel").HasKey(a => a.Id).HasName("Filtro_pk");
        builder.Property(a => a.CodigoRelatorio).HasColumnName("CodigoRelatorio").HasColumnType("varchar").HasMaxLength(5).IsRequired();
        builder.Property(a => a.OidUsuario).HasColumnName("OidUsuario").IsRequired();
        builder.Property(a => a.Nome).HasColumnName("Nome").HasColumnType("varchar").HasMaxLength(100).IsRequired();
        builder.Property(a => a.Filtro).HasColumnName("Filtro").HasColumnType("varchar").IsRequired();
        // GETDATE() fills AtualizadoEm only on insert, when EF leaves the property at its default
        // and omits it; this mapping does nothing to refresh it on updates.
        builder.Property(a => a.DataAtualizacao).HasColumnName("AtualizadoEm").HasDefaultValueSql("GETDATE()").IsRequired();
        builder.Property(a => a.DataCriacao).HasColumnName("CriadoEm").HasDefaultValueSql("GETDATE()").IsRequired();
    }
}
