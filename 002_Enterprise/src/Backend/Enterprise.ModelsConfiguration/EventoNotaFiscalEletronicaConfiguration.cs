/*
 * Maps the electronic invoice event entity onto the EventoNFE table for Entity Framework Core. It
 * sets each property's column name, SQL type, length and enum conversion, and links the event to
 * its detail and history rows in one-to-many relationships. Configure takes effect once this
 * configuration is applied to a ModelBuilder.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class EventoNotaFiscalEletronicaConfiguration : IEntityTypeConfiguration<EventoNotaFiscalEletronica>
    {
        public void Configure(EntityTypeBuilder<EventoNotaFiscalEletronica> builder)
        {
            builder.ToTable("EventoNFE")
                .HasKey(p => p.Id);

            builder.Property(p => p.Id)
                .HasColumnName("ID");

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("NumOrd");

            // The enum is stored as its underlying int and cast back on read, so a member whose
            // value is 3 is written as 3 in IDEvento; renumbering the enum's members would change
            // the meaning of rows already stored.
            builder.Property(p => p.EventoOid)
                .HasConversion(
                    to => (int)to,
                    from => (TipoEventoNotaFiscalEletronica)from)
                .HasColumnName("IDEvento");

            builder.Property(p => p.DataHoraEvento)
                .HasColumnName("dhEvento")
                .HasColumnType("datetime");

            // A null author type is written as NULL and a set value as a byte, so only enum
            // members with values from 0 to 255 round-trip through tpAutor.
            builder.Property(p => p.TipoAutor)
                .HasColumnName("tpAutor")
                .HasConversion(
                    to => to.HasValue ? (byte?)to.Value : (byte?)null,
                    from => from.HasValue ? (TipoAutorEvento)from : (TipoAutorEvento?)null);

            builder.Property(p => p.DataHoraAutorizacao)
                .HasColumnName("dhAutorizacao")
                .HasColumnType("datetime");

            // Non-Unicode text of at most 15 characters; the return status and cancellation
            // protocol use the same limit, while the cancellation status is capped at 5.
            builder.Property(p => p.NumeroProtocoloRetorno)
                .HasColumnName("nProtocolo")
                .HasMaxLength(15)
                .IsUnicode(false);

            builder.Property(p => p.CodigoStatusRetorno)
                .HasColumnName("cStatus")
                .HasMaxLength(15)
                .IsUnicode(false);

            // Both tax totals keep two decimal places and up to 13 digits before the point, the
            // same scale the detail rows use for their per-item values.
            builder.Property(p => p.ValorTotalCBS)
                .HasColumnName("vCBS")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorTotalIBS)
                .HasColumnName("vIBS")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.DataPrevisaoEntrega)
                .HasColumnName("dPrevEntrega")
                .HasColumnType("datetime");

            builder.Property(p => p.DataHoraCancelamento)
                .HasColumnName("dhCancelamento")
                .HasColumnType("datetime");

            builder.Property(p => p.NumeroProtocoloCancelamento)
                .HasColumnName("nProtocoloCancelamento")
                .HasMaxLength(15)
                .IsUnicode(false);

            builder.Property(p => p.CodigoStatusCancelamento)
                .HasColumnName("cStatusCancelamento")
                .HasMaxLength(5)
                .IsUnicode(false);

            builder.Property(p => p.Sequencia)
                .HasColumnName("Sequencia");

            builder.Property(p => p.UsuarioOid)
                .HasColumnName("OIDUsuario");

            builder.Property(p => p.AtualizadoEm)
                .HasColumnName("AtualizadoEm")
                .HasColumnType("datetime");

            // Detail and history rows point back here through IdEventoNotaFiscalEletronica; the
            // child configurations declare the same relationships from their side, so both
            // declarations must name the same foreign key property.
            builder.HasMany(p => p.Detalhes)
                .WithOne(p => p.Evento)
                .HasForeignKey(p => p.IdEventoNotaFiscalEletronica);

            builder.HasMany(p => p.Historicos)
                .WithOne(p => p.Evento)
                .HasForeignKey(p => p.IdEventoNotaFiscalEletronica);
        }
    }
}
