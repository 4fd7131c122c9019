/*
 * Maps the nota fiscal complement entity onto the COMPLNFFAT table, keyed by NumeroDeOrdem, and
 * gives each property its column name. Some properties also get size, Unicode and fixed-length
 * settings. EF Core runs Configure once while it builds the model. On save it passes values
 * through the "to" lambdas of the converters, and on read through the "from" lambdas. Nullable
 * booleans are stored as nullable bytes and the person type as a one-letter code. DataSaida and
 * ImprimeDataSaida are left out when a new row is inserted.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.ModelsConfiguration
{
    public class ComplementoNotaFiscalFaturamentoConfiguration : IEntityTypeConfiguration<ComplementoNotaFiscalFaturamento>
    {
        public void Configure(EntityTypeBuilder<ComplementoNotaFiscalFaturamento> builder)
        {
            // NumeroDeOrdem alone identifies a row, so the context cannot track two entities with
            // the same value at once.
            builder.ToTable("COMPLNFFAT")
                    .HasKey(d => d.NumeroDeOrdem);

            builder.Property(d => d.NumeroDeOrdem).HasColumnName("numord");
            builder.Property(d => d.RazaoSocial).HasColumnName("razsoc");
            builder.Property(d => d.Cgc).HasColumnName("cgc");
            builder.Property(d => d.EnderecoEntrega).HasColumnName("endentr");
            builder.Property(d => d.BairroEntrega).HasColumnName("bairentr");
            builder.Property(d => d.CidadeEntrega).HasColumnName("cidentr").HasMaxLength(254).IsUnicode(false);
            // A fixed-length column of two non-Unicode characters, so a shorter value may come
            // back padded with spaces.
            builder.Property(d => d.EstadoEntrega).HasColumnName("estentr").HasMaxLength(2).IsUnicode(false).IsFixedLength();
            builder.Property(d => d.CepEntrega).HasColumnName("cepentr");
            builder.Property(d => d.Logradouro).HasColumnName("LOGRADOURO");
            builder.Property(d => d.Numero).HasColumnName("numero");
            builder.Property(d => d.Complemento).HasColumnName("COMPLEMENTO");
            builder.Property(d => d.Bairro).HasColumnName("bairro");
            builder.Property(d => d.Cep).HasColumnName("cep");
            builder.Property(d => d.Telefone).HasColumnName("fone");
            builder.Property(d => d.Cidade).HasColumnName("cidade");
            builder.Property(d => d.Estado).HasColumnName("estado");
            builder.Property(d => d.Placa).HasColumnName("placa");
            builder.Property(d => d.Endereco).HasColumnName("endereco");
            builder.Property(d => d.Observacao).HasColumnName("observ");
            builder.Property(d => d.DataPrevisaoEntrega).HasColumnName("dPrevEntrega").HasColumnType("datetime");

            // On write, true becomes 1, false becomes 0 and null stays null. On read, only 1 gives
            // true, so a stored 2 reads back as false.
            builder.Property(d => d.ReceberNotificacaoWhatsapp)
                .HasColumnName("ReceberNotificacaoWhatsapp")
                .HasConversion(to => to.HasValue ? (to.Value ? (byte?)1 : (byte?)0) : null, from => from.HasValue ? from.Value == 1 : null);

            builder.Property(d => d.ReceberNotificacaoEmail)
                .HasColumnName("ReceberNotificacaoEmail")
                .HasConversion(to => to.HasValue ? (to.Value ? (byte?)1 : (byte?)0) : null, from => from.HasValue ? from.Value == 1 : null);

            builder.Property(d => d.Celular).HasColumnName("Celular").HasMaxLength(24).IsUnicode(false);
            // The Ignore before-save behavior leaves this column out of INSERT statements, so a
            // value set on a new entity is not written. Updates of existing rows are not governed
            // by this setting.
            builder.Property(d => d.DataSaida).HasColumnName("DTSAI").HasColumnType("smalldatetime").Metadata.SetBeforeSaveBehavior(PropertySaveBehavior.Ignore);
            builder.Property(d => d.ImprimeDataSaida).HasColumnName("IMPDTSAI").HasColumnType("char(1)").IsUnicode(false).Metadata.SetBeforeSaveBehavior(PropertySaveBehavior.Ignore);
            builder.Property(d => d.CodigoEnderecoEntrega).HasColumnName("codendent");
            builder.Property(d => d.InscricaoEstadual).HasColumnName("inscrest").HasMaxLength(17).IsUnicode(false).IsFixedLength();
            // On write, FISICA becomes "F", JURIDICA becomes "J" and any other value becomes an
            // empty string. On read, anything but "F" or "J" gives INDETERMINADO, so INDETERMINADO
            // still survives a round trip as "".
            builder.Property(d => d.TipoPessoa).HasColumnName("pessoa").HasMaxLength(1).IsUnicode(false).IsFixedLength()
                .HasConversion(
                    to => to == TipoPessoa.FISICA ? "F" : to == TipoPessoa.JURIDICA ? "J" : string.Empty,
                    from => from == "F" ? TipoPessoa.FISICA : from == "J" ? TipoPessoa.JURIDICA : TipoPessoa.INDETERMINADO);
        }
    }
}
