/*
 * Maps LivroFiscalImpostoRenda onto the LivroIR table and renames only its reference properties to
 * R-prefixed legacy columns. Any property not listed here keeps EF Core's default column name,
 * which is the property name, so renaming such a property also changes the column EF Core expects.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.Models.Configuration
{
    public class LivroFiscalImpostoRendaConfiguration : IEntityTypeConfiguration<LivroFiscalImpostoRenda>
    {
        public void Configure(EntityTypeBuilder<LivroFiscalImpostoRenda> builder)
        {
            builder.ToTable("LivroIR");

            builder.Property(p => p.OidDocumentoOrigem).HasColumnName("RDocDeOrigem");
            builder.Property(p => p.OidCliente).HasColumnName("RCliente");
            builder.Property(p => p.OidFilial).HasColumnName("RFilial");
            builder.Property(p => p.OidDocumentoGuia).HasColumnName("RDocDaGuia");
            builder.Property(p => p.OidSituacao).HasColumnName("RSituacao");
            builder.Property(p => p.OidTipoDocumento).HasColumnName("RTipoDoc");
            builder.Property(p => p.OidNatureza).HasColumnName("RNatureza");
        }
    }
}
