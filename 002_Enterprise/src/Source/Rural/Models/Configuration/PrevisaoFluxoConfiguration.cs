/*
 * Maps the PrevisaoFluxo entity onto the PREVISAOFLUXO table for Entity Framework Core and gives
 * each of its six listed properties an upper-case column name. OidFilial and the three OidTitulo
 * properties are stored in R-prefixed columns.
 */
using Enterprise.Models;
using Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PrevisaoFluxoConfiguration : IEntityTypeConfiguration<PrevisaoFluxo>
    {
        public void Configure(EntityTypeBuilder<PrevisaoFluxo> builder)
        {
            builder.ToTable("PREVISAOFLUXO");

            // Properties of the entity that are not listed here keep EF Core's default mapping,
            // which uses the property name as the column name.
            builder.Property(c => c.OidFilial).HasColumnName("RFILIAL");
            builder.Property(c => c.OidTitulo1).HasColumnName("RTITULO1");
            builder.Property(c => c.OidTitulo2).HasColumnName("RTITULO2");
            builder.Property(c => c.OidTitulo3).HasColumnName("RTITULO3");
            builder.Property(c => c.Data).HasColumnName("DATA");
            builder.Property(c => c.Valor).HasColumnName("VALOR");
        }
    }
}
