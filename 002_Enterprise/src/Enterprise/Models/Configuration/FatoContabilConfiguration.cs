/*
 * Maps the FatoContabil entity onto the FatoContabil table with Oid as the key. Each property gets
 * an upper-case column name, and the R-prefixed columns hold the Oid-named properties one to one.
 * One bool is stored as an int.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class FatoContabilConfiguration : IEntityTypeConfiguration<FatoContabil>
    {
        public void Configure(EntityTypeBuilder<FatoContabil> builder)
        {
            builder.ToTable("FatoContabil")
                .HasKey(a => a.Oid);

            builder.Property(f => f.Oid).HasColumnName("OID");
            builder.Property(f => f.FilialOid).HasColumnName("RFILIAL");
            builder.Property(f => f.MovimentoOid).HasColumnName("RMOVIMENTO");
            builder.Property(f => f.HistoricoOid).HasColumnName("RHISTORICO");
            builder.Property(f => f.ContaContabilOid).HasColumnName("RCONTA");
            builder.Property(f => f.OrigemOid).HasColumnName("RORIGEM");
            builder.Property(f => f.TipoOid).HasColumnName("RTIPO");
            builder.Property(f => f.PessoaOid).HasColumnName("RPESSOA");
            builder.Property(f => f.LivroTributoOid).HasColumnName("RLIVROTRIBUTO");
            // ZerarResultados writes true as 1 and false as 0; on reading only 1 gives true, so
            // any other stored number loads as false.
            builder.Property(f => f.ZerarResultados).HasColumnName("ZERARRESULTADOS")
                   .HasConversion(v => v ? 1 : 0, v => v == 1);
            // Sinal, Documento and Valor have no converter or column type here, so their SQL types
            // follow the CLR property types.
            builder.Property(f => f.Sinal).HasColumnName("SINAL");
            builder.Property(f => f.Documento).HasColumnName("DOCUMENTO");
            builder.Property(f => f.Historico).HasColumnName("HISTORICO").HasColumnType("varchar");
            builder.Property(f => f.Valor).HasColumnName("VALOR");

        }
    }
}
