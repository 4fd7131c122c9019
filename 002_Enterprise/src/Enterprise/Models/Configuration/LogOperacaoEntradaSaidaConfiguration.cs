/*
 * Maps LogOperacaoEntradaSaida onto the table of the same name for Entity Framework Core, keyed by
 * the operation number. Every property only gets an explicit column name, and no relationships are
 * configured.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LogOperacaoEntradaSaidaConfiguration : IEntityTypeConfiguration<LogOperacaoEntradaSaida>
    {
        public void Configure(EntityTypeBuilder<LogOperacaoEntradaSaida> builder)
        {
            // NumeroOperacao is the single key. Its column name NumOperacao is set further down,
            // and EF Core applies it to the key as well.
            builder.ToTable("LogOperacaoEntradaSaida").HasKey(i => i.NumeroOperacao);

            builder.Property(i => i.DataHora).HasColumnName("DATAHORA");
            builder.Property(i => i.EstNota).HasColumnName("ESTNOTA");
            builder.Property(i => i.FilialAdicional).HasColumnName("FILIALADICIONAL");
            builder.Property(i => i.FilialAtualizada).HasColumnName("FILIALATUALIZADA");
            builder.Property(i => i.FilialNotaFiscal).HasColumnName("FILIALNF");
            builder.Property(i => i.NumeroOrdem).HasColumnName("NUMORD");
            builder.Property(i => i.SituacaoNota).HasColumnName("SITNOTA");
            builder.Property(i => i.TipoNotaFiscal).HasColumnName("TIPONF");
            builder.Property(i => i.NumeroOperacao).HasColumnName("NumOperacao");
            // OidUsuario is a plain column here. With no navigation configured, loading user data
            // takes an explicit join.
            builder.Property(i => i.OidUsuario).HasColumnName("USUARIO");
        }
    }
}
