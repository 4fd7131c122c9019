/*
 * Maps the OperacaoEventualICMSLivroFiscal entity to table OPEVICMLIF for Entity Framework Core,
 * which calls Configure while it builds the model. Configure sets the composite key first, then
 * binds each property to its column, most as varchar, with explicit precision on the value and
 * flag columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Enterprise.ModelsConfiguration
{
    public class OperacaoEventualICMSLivroFiscalConfiguration : IEntityTypeConfiguration<OperacaoEventualICMSLivroFiscal>
    {
        public void Configure(EntityTypeBuilder<OperacaoEventualICMSLivroFiscal> builder)
        {
            //nome de tabela
            builder.ToTable("OPEVICMLIF")
                   .HasKey(i => new
                   {
                       i.Filial,
                       i.AnoReferencia,
                       i.MesReferencia,
                       i.TipoOperacao,
                       i.SequencialOperacao
                   });

            builder.Property(i => i.Filial)
                   .HasColumnName("FILIAL")
                   .HasColumnType("varchar");

            builder.Property(i => i.TipoOperacao)
                   .HasColumnName("TIPOPER")
                   .HasColumnType("varchar");

            builder.Property(i => i.MesReferencia)
                   .HasColumnName("MESREF")
                   .HasColumnType("varchar");

            builder.Property(i => i.AnoReferencia)
                   .HasColumnName("ANOREF")
                   .HasColumnType("varchar");

            builder.Property(i => i.SequencialOperacao)
                   .HasColumnName("SEQOPER")
                   .HasColumnType("varchar");

            builder.Property(i => i.Descricao)
                .HasColumnName("DESCRICAO")
                .HasColumnType("varchar");

            // Precision 15 and scale 2 allow 13 digits before the decimal point and 2 after, so
            // 1234.567 is stored with only two decimals.
            builder.Property(i => i.Valor)
                   .HasColumnName("VALOR")
                   .HasPrecision(15, 2);

            builder.Property(i => i.CodigoAjusteApuracao)
                   .HasColumnName("COD_AJ_APUR")
                   .HasColumnType("varchar");

            builder.Property(i => i.TipoImposto)
                   .HasColumnName("TIPOIMPOSTO")
                   .HasColumnType("varchar");

            builder.Property(i => i.NumeroOrdem)
                   .HasColumnName("NUMORD")
                   .HasColumnType("int");

            // This flag and BloquearSPED below are each declared as one digit with no decimals.
            builder.Property(i => i.FlagCriacao)
                   .HasColumnName("FLAGCRIACAO")
                   .HasPrecision(1, 0);

            builder.Property(i => i.BloquearSPED)
                   .HasColumnName("BLOQUEARSPED")
                   .HasPrecision(1, 0);
        }
    }
}
