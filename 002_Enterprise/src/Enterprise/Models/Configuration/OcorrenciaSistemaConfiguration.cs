/*
 * Maps OcorrenciaSistema to the OcorrenciaSistema table for EF Core as a keyless entity whose
 * properties are bound to upper-case column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class OcorrenciaSistemaConfiguration : IEntityTypeConfiguration<OcorrenciaSistema>
{
    public void Configure(EntityTypeBuilder<OcorrenciaSistema> builder)
    {
        // A keyless entity type can be queried but is never change-tracked, so SaveChanges cannot
        // insert, update or delete these rows.
        builder.ToTable("OcorrenciaSistema").HasNoKey();
        builder.Property(d => d.DataHora).HasColumnName("DATAHORA");
        builder.Property(d => d.Estacao).HasColumnName("ESTACAO");
        builder.Property(d => d.OidSessaoAplicativo).HasColumnName("RSESSAOAPLICATIVO");
        builder.Property(d => d.Sistema).HasColumnName("SISTEMA");
        builder.Property(d => d.Texto).HasColumnName("TEXTO");
        builder.Property(d => d.Usuario).HasColumnName("USUARIO");
        builder.Property(d => d.Versao).HasColumnName("VERSAO");
    }
}
