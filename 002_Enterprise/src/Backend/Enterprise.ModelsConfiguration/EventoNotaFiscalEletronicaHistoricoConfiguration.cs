/*
 * Maps the processing history of an electronic invoice event onto the EventoNFE_Historico table.
 * Each row records one processing step with its time, status code, message code, free text and
 * operation. Rows link to their parent event through IdEventoNotaFiscalEletronica, stored as
 * IDEventoNFe.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class EventoNotaFiscalEletronicaHistoricoConfiguration : IEntityTypeConfiguration<EventoNotaFiscalEletronicaHistorico>
    {
        public void Configure(EntityTypeBuilder<EventoNotaFiscalEletronicaHistorico> builder)
        {
            builder.ToTable("EventoNFE_Historico")
                .HasKey(p => p.Id);

            builder.Property(p => p.Id)
                .HasColumnName("ID");

            builder.Property(p => p.IdEventoNotaFiscalEletronica)
                .HasColumnName("IDEventoNFe");

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("NumOrd");

            builder.Property(p => p.DataHoraProcessamento)
                .HasColumnName("dProcessamento")
                .HasColumnType("datetime");

            // Status and message codes are non-Unicode and capped at 5 characters.
            builder.Property(p => p.CodigoStatus)
                .HasColumnName("cStatus")
                .HasMaxLength(5)
                .IsUnicode(false);

            builder.Property(p => p.CodigoMensagemInconsistencia)
                .HasColumnName("CodMensagem")
                .HasMaxLength(5)
                .IsUnicode(false);

            // Free history text is capped at 254 non-Unicode characters.
            builder.Property(p => p.Historico)
                .HasColumnName("Historico")
                .HasMaxLength(254)
                .IsUnicode(false);

            // A null operation stays NULL and a set one is written as its int value, so changing
            // the enum's member values would change the meaning of stored rows.
            builder.Property(p => p.Operacao)
                .HasConversion(
                    to => to.HasValue ? (int)to : (int?)null,
                    from => from.HasValue ? (OperacaoEventoNFe)from : (OperacaoEventoNFe?)null)
                .HasColumnName("Operacao");

            builder.Property(p => p.UsuarioOid)
                .HasColumnName("OIDUsuario");

            // The same relationship as in the event configuration, seen from the child side.
            builder.HasOne(p => p.Evento)
                .WithMany(p => p.Historicos)
                .HasForeignKey(p => p.IdEventoNotaFiscalEletronica);
        }
    }
}
