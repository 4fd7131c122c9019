/*
 * Maps state records to table ESTADOSCAD, giving each ICMS rate and each freight base percentage
 * an explicit column, with no key configured here. The columns follow one pattern that matches the
 * property names. Digit 1 holds the within-state values, 2 the out-of-state south values and 3 the
 * out-of-state north values. CON and NCO pair with Contribuinte and NaoContribuinte, MER and FTE
 * with Mercadoria and Frete, and PBCAL with the freight base percentage.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EstadoConfiguration: IEntityTypeConfiguration<Estado>
{
    public void Configure(EntityTypeBuilder<Estado> builder)
    {
        builder.ToTable("ESTADOSCAD");
        
        // Sigla, Nome and CodigoICMS are non-Unicode varchar, while the rate columns keep the
        // provider's default types.
        builder.Property(c => c.Sigla).HasColumnName("SIGLA").HasColumnType("varchar");
        builder.Property(c => c.Nome).HasColumnName("NOME").HasColumnType("varchar");
        builder.Property(c => c.CodigoICMS).HasColumnName("CODICMS").HasColumnType("varchar");
        builder.Property(c => c.AliquotaICMS).HasColumnName("ALIQICMS");
        builder.Property(c => c.AliquotaICMSDentroEstadoContribuinteMercadoria).HasColumnName("CONICM1MER");
        builder.Property(c => c.AliquotaICMSDentroEstadoContribuinteFrete).HasColumnName("CONICM1FTE");
        builder.Property(c => c.AliquotaICMSDentroEstadoNaoContribuinteMercadoria).HasColumnName("NCOICM1MER");
        builder.Property(c => c.AliquotaICMSDentroEstadoNaoContribuinteFrete).HasColumnName("NCOICM1FTE");
        // Each numbered zone has a single PBCAL column, with no split between contribuinte and
        // non-contribuinte.
        builder.Property(c => c.PercentualBaseCalculoFreteDentroEstado).HasColumnName("PBCAL1FRET");
        builder.Property(c => c.AliquotaICMSForaEstadoSulContribuinteMercadoria).HasColumnName("CONICM2MER");
        builder.Property(c => c.AliquotaICMSForaEstadoSulContribuinteFrete).HasColumnName("CONICM2FTE");
        builder.Property(c => c.AliquotaICMSForaEstadoSulNaoContribuinteMercadoria).HasColumnName("NCOICM2MER");
        builder.Property(c => c.AliquotaICMSForaEstadoSulNaoContribuinteFrete).HasColumnName("NCOICM2FTE");
        builder.Property(c => c.PercentualBaseCalculoFreteForaEstadoSul).HasColumnName("PBCAL2FRET");
        builder.Property(c => c.AliquotaICMSForaEstadoNorteContribuinteMercadoria).HasColumnName("CONICM3MER");
        builder.Property(c => c.AliquotaICMSForaEstadoNorteContribuinteFrete).HasColumnName("CONICM3FTE");
        builder.Property(c => c.AliquotaICMSForaEstadoNorteNaoContribuinteMercadoria).HasColumnName("NCOICM3MER");
        builder.Property(c => c.AliquotaICMSForaEstadoNorteNaoContribuinteFrete).HasColumnName("NCOICM3FTE");
        builder.Property(c => c.PercentualBaseCalculoFreteForaEstadoNorte).HasColumnName("PBCAL3FRET");
        // PERCADICIONALICMS has no zone digit, so it sits outside the numbered groups.
        builder.Property(c => c.PercentualAdicionalICMS).HasColumnName("PERCADICIONALICMS");
    }
}
