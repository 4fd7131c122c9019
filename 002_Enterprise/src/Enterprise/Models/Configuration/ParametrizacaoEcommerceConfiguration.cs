/*
 * Maps ParametrizacaoECommerce to the PARAMETRIZACAO_ECOMMERCE table for EF Core, holding a value
 * for a parameter on a platform.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ParametrizacaoEcommerceConfiguration : IEntityTypeConfiguration<ParametrizacaoECommerce>
{
    public void Configure(EntityTypeBuilder<ParametrizacaoECommerce> builder)
    {
        builder.ToTable("PARAMETRIZACAO_ECOMMERCE").HasKey(d => d.Id);
        builder.Property(d => d.Id).HasColumnName("ID");
        builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
        builder.Property(d => d.ParametroECommerceId).HasColumnName("RPARAMETRO");
        // The value is stored as varchar text whatever kind of parameter it belongs to.
        builder.Property(d => d.Valor).HasColumnType("varchar").HasColumnName("VALOR");
    }
}
