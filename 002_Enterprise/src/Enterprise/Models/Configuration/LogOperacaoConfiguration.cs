/*
 * Maps LogOperacao onto table LogOperCad for Entity Framework Core, keyed by Oid. Most properties
 * only get legacy column names. Two string codes are typed as varchar, and the user and client ids
 * double as foreign keys, so a log row can load its Usuario and Cliente navigations.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LogOperacaoConfiguration : IEntityTypeConfiguration<LogOperacao>
    {
        public void Configure(EntityTypeBuilder<LogOperacao> builder)
        {
            builder.ToTable("LogOperCad")
                .HasKey(i => i.Oid);

            builder.Property(i => i.Oid).HasColumnName("OID");
            builder.Property(i => i.NumeroOrdem).HasColumnName("NUMORD");
            builder.Property(i => i.Arquivo).HasColumnName("ARQUIVO");
            builder.Property(i => i.Data).HasColumnName("DATA");
            builder.Property(i => i.UsuarioOid).HasColumnName("USUARIO");
            builder.Property(i => i.CodigoOperacao).HasColumnName("CODOPERA");
            builder.Property(i => i.ClienteOid).HasColumnName("CODCLIE");
            builder.Property(i => i.Exportado).HasColumnName("EXPORTADO");
            // The branch code and the product code below are typed as varchar, so EF Core sends
            // them as non-Unicode strings that match the legacy column types.
            builder.Property(i => i.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(i => i.Opcao).HasColumnName("OPCAO");
            builder.Property(i => i.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(i => i.NumeroDocumento).HasColumnName("NUMDOC");
            builder.Property(i => i.Referencia).HasColumnName("REFERENCIA");
            builder.Property(i => i.Sistema).HasColumnName("SIST");
            builder.Property(i => i.HistoricoAlteracao).HasColumnName("HISTORICOALTERACAO");


            // Both relationships use WithMany() with no argument, so Usuario and Cliente hold no
            // collection of log rows. UsuarioOid and ClienteOid are the column values EF Core
            // writes when saving.
            builder.HasOne(e => e.Usuario).WithMany().HasForeignKey(e => e.UsuarioOid);
            builder.HasOne(e => e.Cliente).WithMany().HasForeignKey(e => e.ClienteOid);

        }
    }
}
