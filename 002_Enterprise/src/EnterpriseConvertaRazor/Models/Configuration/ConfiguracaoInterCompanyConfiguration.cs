/*
 * Maps ConfiguracaoInterCompany onto a table of the same name with Id as its key, giving each
 * property an explicitly named column. The properties come in two parallel sets, one ending in
 * ContaRec and one in ContaPag, each with the same kinds of fields: host, database name, user,
 * Senha field, emitter Oid list, initial dates and two Oid references. The mapping only names and
 * types the columns and adds no relationships or defaults.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ConfiguracaoInterCompanyConfiguration : IEntityTypeConfiguration<ConfiguracaoInterCompany>
    {
        public void Configure(EntityTypeBuilder<ConfiguracaoInterCompany> builder)
        {
            builder.ToTable("ConfiguracaoInterCompany")
                .HasKey(d => d.Id);

            // Each string column here is given the bare varchar type with no length set in this
            // mapping.
            builder.Property(d => d.HostBDContaRec)
                .HasColumnName("HostBDContaRec")
                .HasColumnType("varchar");

            builder.Property(d => d.NomeBDContaRec)
                .HasColumnName("NomeBDContaRec")
                .HasColumnType("varchar");

            builder.Property(d => d.UsuarioBDContaRec)
                .HasColumnName("UsuarioBDContaRec")
                .HasColumnType("varchar");

            builder.Property(d => d.SenhaBDContaRec)
                .HasColumnName("SenhaBDContaRec")
                .HasColumnType("varchar");

            builder.Property(d => d.HostBDContaPag)
                .HasColumnName("HostBDContaPag")
                .HasColumnType("varchar");

            builder.Property(d => d.NomeBDContaPag)
                .HasColumnName("NomeBDContaPag")
                .HasColumnType("varchar");

            builder.Property(d => d.UsuarioBDContaPag)
                .HasColumnName("UsuarioBDContaPag")
                .HasColumnType("varchar");

            builder.Property(d => d.SenhaBDContaPag)
                .HasColumnName("SenhaBDContaPag")
                .HasColumnType("varchar");

            // Each ListaOidEmitente value lives in one varchar column rather than in a related
            // table.
            builder.Property(d => d.ListaOidEmitenteContaPag)
                .HasColumnName("ListaOidEmitenteContaPag")
                .HasColumnType("varchar");

            builder.Property(d => d.ListaOidEmitenteContaRec)
                .HasColumnName("ListaOidEmitenteContaRec")
                .HasColumnType("varchar");

            // The date columns have no HasColumnType, so their SQL type comes from the provider's
            // default for the property's CLR type.
            builder.Property(d => d.EmissaoInicialContaPag)
                .HasColumnName("EmissaoInicialContaPag");

            builder.Property(d => d.VencimentoInicialContaPag)
                .HasColumnName("VencimentoInicialContaPag");

            builder.Property(d => d.EmissaoInicialContaRec)
                .HasColumnName("EmissaoInicialContaRec");

            builder.Property(d => d.VencimentoInicialContaRec)
                .HasColumnName("VencimentoInicialContaRec");

            // The column names put Oid first while the properties put it last, so renaming either
            // side means keeping this mapping in step; these are plain columns with no
            // relationship configured here.
            builder.Property(d => d.LocalPortadorContaPagOid)
                .HasColumnName("OidLocalPortadorContaPag");

            builder.Property(d => d.LocalPortadorContaRecOid)
                .HasColumnName("OidLocalPortadorContaRec");

            builder.Property(d => d.DocumentoContaPagOid)
                .HasColumnName("OidDocumentoContaPag");

            builder.Property(d => d.DocumentoContaRecOid)
                .HasColumnName("OidDocumentoContaRec");

            // AtualizadoEm is an ordinary mapped column, and nothing in this configuration fills
            // it in on save.
            builder.Property(d => d.AtualizadoEm)
                .HasColumnName("AtualizadoEm");

        }
    }
}
