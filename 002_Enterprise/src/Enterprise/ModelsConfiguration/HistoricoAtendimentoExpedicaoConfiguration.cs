/*
 * Maps the HistoricoAtendimentoExpedicao entity onto the HistEntCad table for EF Core. Rows are
 * identified by order number, history date and history type rather than by the Id column. Most
 * text columns are fixed-width non-Unicode char columns with legacy lower- or upper-case names.
 * The SaiuParaEntrega flag is converted between bool and byte.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class HistoricoAtendimentoExpedicaoConfiguration : IEntityTypeConfiguration<HistoricoAtendimentoExpedicao>
    {
        public void Configure(EntityTypeBuilder<HistoricoAtendimentoExpedicao> builder)
        {
            // EF identifies and tracks rows by this composite key, so two entries with the same
            // NumeroOrdem, DataHistorico and TipoHistorico count as the same entity; all three
            // values must be set before insert.
            builder.ToTable("HistEntCad")
                .HasKey(p => new
                {
                    p.NumeroOrdem,
                    p.DataHistorico,
                    p.TipoHistorico
                });

            builder.Property(p => p.CodigoProduto)
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("CODPRO");

            builder.Property(p => p.CodigoLiberacaoEstorno)
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("CODSEN");

            builder.Property(p => p.CodigoTransportadora)
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("codtran");

            // Unlike its neighbours, this column is not fixed length, so values of up to 11
            // characters are kept without padding.
            builder.Property(p => p.CpfMotorista)
                .HasMaxLength(11)
                .IsUnicode(false)
                .HasColumnName("CPFMOTORISTA");

            // smalldatetime stores values to the minute, so the seconds of DataHistorico are
            // rounded away in the database while the key value held in memory keeps them.
            builder.Property(p => p.DataHistorico)
                .HasColumnName("dthist")
                .HasColumnType("smalldatetime");

            builder.Property(p => p.DataPrevisaoEntrega)
                .HasColumnName("dtprevent")
                .HasColumnType("smalldatetime");

            builder.Property(p => p.CodigoFilial)
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("filial");

            // Id is not part of the key but is marked as generated on add, so EF expects the
            // database to supply it on insert and reads it back afterwards.
            builder.Property(p => p.Id)
                .HasColumnName("ID")
                .ValueGeneratedOnAdd();

            builder.Property(p => p.ItemNotaFiscal)
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("ITEMNF");

            builder.Property(p => p.NumeroNota)
                .HasMaxLength(13)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("numnota");

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("numord");

            builder.Property(p => p.Observacao)
                .HasMaxLength(254)
                .IsUnicode(false)
                .HasColumnName("OBSERVACAO");

            // HasDefaultValue(0) lets the database supply 0 whenever the property holds its CLR
            // default at insert.
            builder.Property(p => p.NumeroOrdemMontagem)
                .HasDefaultValue(0)
                .HasColumnName("ordmontagem");

            builder.Property(p => p.ResponsavelEntrega)
                .HasMaxLength(30)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("respentr");

            builder.Property(p => p.Ritemcli)
                .HasColumnName("RITEMCLI");

            builder.Property(p => p.Serie)
                .HasMaxLength(3)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("serie");

            builder.Property(p => p.TextoLivre)
                .HasMaxLength(100)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("texto");

            builder.Property(p => p.TipoHistorico)
                .HasMaxLength(1)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("tipohist");

            builder.Property(p => p.Usuario)
                .HasMaxLength(8)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasColumnName("usuario");

            builder.Property(p => p.EnderecoTransbordo)
                .HasMaxLength(254)
                .IsUnicode(false)
                .HasColumnName("EnderecoTransbordo");

            // numeric(3, 0) holds whole counts from -999 to 999, and the database rejects larger
            // values when they are saved.
            builder.Property(p => p.QuantidadeVolumeCD)
                .HasColumnType("numeric(3, 0)")
                .HasColumnName("QtdeVolumeCD");

            builder.Property(p => p.QuantidadeVolumeLoja)
                .HasColumnType("numeric(3, 0)")
                .HasColumnName("QtdeVolumeLoja");

            // True is written as byte 1 and false as 0; when reading, only 1 becomes true, so a
            // stored 2, for example, is read as false.
            builder.Property(p => p.SaiuParaEntrega)
                .HasColumnName("SaiuParaEntrega")
                .HasConversion(
                    to => (byte)(to ? 1 : 0),
                    from => from == 1
                );
        }
    }
}
