/*
 * Maps LogCatalogoPadrao onto table LOG_CATALOGO_PADRAO for Entity Framework Core. Each property
 * gets its column name, the product code is typed as varchar, and the boolean Variacao is stored
 * as an integer flag.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LogCatalogoPadraoConfiguration : IEntityTypeConfiguration<LogCatalogoPadrao>
    {
        public void Configure(EntityTypeBuilder<LogCatalogoPadrao> builder)
        {
            builder.ToTable("LOG_CATALOGO_PADRAO")
                .HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("Id");
            // Forcing varchar makes EF Core send this value as a non-Unicode string, matching the
            // column's type in comparisons.
            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(d => d.OidPlataforma).HasColumnName("RPLATAFORMA");
            builder.Property(d => d.Comando).HasColumnName("COMANDO");
            builder.Property(d => d.Tipo).HasColumnName("TIPO");
            builder.Property(d => d.Mensagem).HasColumnName("MENSAGEM");
            builder.Property(d => d.CodigoCatalogo).HasColumnName("CODIGOCATALOGO");
            builder.Property(d => d.OidStatusCatalogo).HasColumnName("OIDSTATUSCATALOGO");
            // Writes true as 1 and false as 0. On read only exactly 1 becomes true, so a stored 2
            // or -1 reads back as false.
            builder.Property(d => d.Variacao)
              .HasColumnName("VARIACAO")
              .HasConversion(
                  v => v ? 1 : 0,  
                  v => v == 1      
              );
            builder.Property(d => d.CriadoEm).HasColumnName("CRIADOEM");
        }

    }
}
