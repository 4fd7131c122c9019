/*
 * Maps ParametroECommerce to the PARAMETRO_ECOMMERCE table for EF Core, keyed by Id, with text
 * columns pinned to varchar.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ParametroECommerceConfiguration : IEntityTypeConfiguration<ParametroECommerce>
{
    public void Configure(EntityTypeBuilder<ParametroECommerce> builder)
    {
        builder.ToTable("PARAMETRO_ECOMMERCE").HasKey(d => d.Id);
        builder.Property(d => d.Id).HasColumnName("ID");
        // Platform and object-list references are plain scalar columns; this mapping configures no
        // relationship or navigation for them.
        builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
        builder.Property(d => d.Nome).HasColumnType("varchar").HasColumnName("NOME");
        builder.Property(d => d.NomeInterno).HasColumnType("varchar").HasColumnName("NOMEINTERNO");
        builder.Property(d => d.Tipo).HasColumnType("varchar").HasColumnName("TIPO");
        builder.Property(d => d.ListaDeObjetosOid).HasColumnName("RLISTADEOBJETOS");
        builder.Property(d => d.InformacaoMU).HasColumnType("varchar").HasColumnName("INFORMACAOMU");
        builder.Property(d => d.Observacao).HasColumnType("varchar").HasColumnName("OBSERVACAO");
        // Ilimitado and Geral get column names only, so their column types follow EF Core's
        // inference from the property types.
        builder.Property(d => d.Ilimitado).HasColumnName("ILIMITADO");
        builder.Property(d => d.Geral).HasColumnName("GERAL");
    }
}
