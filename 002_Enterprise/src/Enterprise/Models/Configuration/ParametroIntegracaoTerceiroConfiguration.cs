/*
 * Maps ParametroIntegracaoTerceiro to the PARAMETRO_INTEGRACAOTERC table for EF Core, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ParametroIntegracaoTerceiroConfiguration : IEntityTypeConfiguration<ParametroIntegracaoTerceiro>
{
    public void Configure(EntityTypeBuilder<ParametroIntegracaoTerceiro> builder)
    {
        builder.ToTable("PARAMETRO_INTEGRACAOTERC").HasKey(d => d.Id);
        builder.Property(d => d.Id).HasColumnName("ID");
        // Integrador holds the value of the RINTEGRADOR column; no relationship is configured for
        // it.
        builder.Property(d => d.Integrador).HasColumnName("RINTEGRADOR");
    }
}
