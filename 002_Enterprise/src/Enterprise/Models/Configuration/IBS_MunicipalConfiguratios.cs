/*
 * Maps IBS_Municipal onto ALIQUOTA_IBS_Municipal, keyed by ID. Each row holds a required
 * municipality reference, two percentages with four decimals, a required validity date range, and
 * audit columns for who last changed the row and when.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class IBS_MunicipalConfiguratios : IEntityTypeConfiguration<IBS_Municipal>
    {
        public void Configure(EntityTypeBuilder<IBS_Municipal> builder)
        {
            builder.ToTable("ALIQUOTA_IBS_Municipal")
                   .HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            // MunicipioOid is stored in OIDCidade as a plain required column. This configuration
            // declares no relationship to a city entity.
            builder.Property(d => d.MunicipioOid).HasColumnName("OIDCidade").IsRequired();
            // Precision 18 with scale 4 allows 14 digits before the point and 4 after, for example
            // 2.5000.
            builder.Property(d => d.PercentualIBS).HasColumnName("pIBS").HasPrecision(18, 4).IsRequired();
            builder.Property(d => d.PercentualVariacaoAliqReferencia).HasColumnName("pVariacaoAliqReferencia").HasPrecision(18, 4).IsRequired();
            // Both ends of the validity range are required.
            builder.Property(d => d.DataInicioVigencia).HasColumnName("DtInicioVigencia").IsRequired();
            builder.Property(d => d.DataFimVigencia).HasColumnName("DtFimVigencia").IsRequired();

            // The audit columns are not marked required, and their SQL types are fixed to datetime
            // and int.
            builder.Property(d => d.AtualizadoEm)
                .HasColumnName("AtualizadoEm")
                .HasColumnType("datetime");

            builder.Property(d => d.AtualizadoPor)
                .HasColumnName("AtualizadoPor")
                .HasColumnType("int");
        }
    }
}
