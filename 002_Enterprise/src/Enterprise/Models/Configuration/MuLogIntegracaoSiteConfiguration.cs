/*
 * Maps site-integration log entries onto table MULOGINTEGRACAOSITE, with a key generated by the
 * database and a named column for each listed property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class MuLogIntegracaoSiteConfiguration : IEntityTypeConfiguration<MuLogIntegracaoSite>
    {
        public void Configure(EntityTypeBuilder<MuLogIntegracaoSite> builder)
        {
            builder.ToTable("MULOGINTEGRACAOSITE")
                .HasKey(d => d.Id);

            // Id has no explicit column name, so it maps by convention to column Id. Its value is
            // generated on insert and read back by EF Core.
            builder.Property(d => d.Id).ValueGeneratedOnAdd();

            builder.Property(d => d.Objeto)
                .HasColumnName("OBJETO");

            builder.Property(d => d.Codigo)
                .HasColumnName("CODIGO");

            builder.Property(d => d.Operacao)
                .HasColumnName("OPERACAO");

            builder.Property(d => d.Data)
                .HasColumnName("DATA");

            // OidPlataforma is stored under RPLATAFORMA, a column name that differs from the
            // property name by more than letter case.
            builder.Property(d => d.OidPlataforma)
                .HasColumnName("RPLATAFORMA");

            builder.Property(d => d.IntegradoEm)
                .HasColumnName("INTEGRADOEM");

            builder.Property(d => d.Estacao)
                .HasColumnName("ESTACAO");

            builder.Property(d => d.UsuarioWS)
                .HasColumnName("USUARIOWS");

            builder.Property(d => d.Protocolo)
                .HasColumnName("PROTOCOLO");

            builder.Property(d => d.StatusProtocolo)
                .HasColumnName("STATUSPROTOCOLO");

            builder.Property(d => d.CodigoProdutoIntegrador)
                .HasColumnName("CODIGOPRODUTOINTEGRADOR");

            // Observacao is the only column in this mapping forced to non-Unicode varchar; the
            // rest keep the types that conventions give them.
            builder.Property(d => d.Observacao)
                .HasColumnName("Observacao")
                .HasColumnType("varchar");
        }
    }
}
