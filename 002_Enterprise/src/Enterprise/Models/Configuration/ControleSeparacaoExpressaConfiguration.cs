/*
 * Maps the ControleSeparacaoExpressa entity onto the CONTROLESEPARACAOEXPRESSA table for Entity
 * Framework Core, which calls Configure while building its model. Each property is bound to an
 * upper-case column name. No relationships are declared, so the R-prefixed columns stay plain
 * scalar values here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleSeparacaoExpressaConfiguration : IEntityTypeConfiguration<ControleSeparacaoExpressa>
    {
        public void Configure(EntityTypeBuilder<ControleSeparacaoExpressa> builder)
        {
            // Id is the primary key, so EF Core tracks, updates and deletes rows by it.
            builder.ToTable("CONTROLESEPARACAOEXPRESSA").HasKey(c => c.Id);

            builder.Property(c => c.Id).HasColumnName("ID");
            builder.Property(c => c.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(c => c.Item).HasColumnName("RITEM");
            // Forces the varchar column type for FilialRetirada instead of the provider's default
            // string type.
            builder.Property(a => a.FilialRetirada).HasColumnType("varchar").HasColumnName("FILIALRETIRADA");
            builder.Property(c => c.NumeroLista).HasColumnName("NUMEROLISTA");
            builder.Property(c => c.Separador).HasColumnName("RSEPARADOR");

            builder.Property(c => c.DataInclusao).HasColumnName("DTINCLUSAO");
            builder.Property(c => c.DataInicioSeparacao).HasColumnName("DTINICIOSEPARACAO");
            builder.Property(c => c.DataFimSeparacao).HasColumnName("DTFIMSEPARACAO");
            builder.Property(c => c.DataCancelamento).HasColumnName("DTCANCELAMENTO");
            builder.Property(c => c.DataEmissaoNotaFiscal).HasColumnName("DTEMISSAONF");
            builder.Property(c => c.DataConfirmacaoEntrega).HasColumnName("DTCONFIRMACAOENTREGA");

            builder.Property(c => c.UsuarioConfirmacao).HasColumnName("RUSUARIOCONFIRMACAO");
            builder.Property(c => c.UsuarioCancelamento).HasColumnName("RUSUARIOCANCELAMENTO");
            builder.Property(c => c.UsuarioEmissaoNotaFiscal).HasColumnName("RUSUARIOEMISSAONF");
            // Precision 2 with scale 0 limits Situacao to whole numbers of at most two digits,
            // that is from -99 to 99.
            builder.Property(c => c.Situacao).HasColumnName("SITUACAO").HasPrecision(2, 0);
            builder.Property(c => c.AtualizadoEm).HasColumnName("ATUALIZADOEM");
        }
    }
}
