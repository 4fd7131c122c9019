/*
 * Maps the detail lines of an electronic invoice event onto the EventoNFE_Detalhe table. Each row
 * stores an item's quantity, unit and CBS/IBS values, and can reference an item of another invoice
 * through a 44-character access key. Rows hang off their parent event through
 * IdEventoNotaFiscalEletronica, kept in the IDEventoNFe column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class EventoNotaFiscalEletronicaDetalheConfiguration : IEntityTypeConfiguration<EventoNotaFiscalEletronicaDetalhe>
    {
        public void Configure(EntityTypeBuilder<EventoNotaFiscalEletronicaDetalhe> builder)
        {
            builder.ToTable("EventoNFE_Detalhe")
                .HasKey(p => p.Id);

            builder.Property(p => p.Id)
                .HasColumnName("ID");

            builder.Property(p => p.IdEventoNotaFiscalEletronica)
                .HasColumnName("IDEventoNFe");

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("NumOrd");

            // Item, Unidade and ItemRef are fixed-length non-Unicode columns of 5, 6 and 5
            // characters, so shorter values are stored padded to that width.
            builder.Property(p => p.Item)
                .HasColumnName("Item")
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength();

            // Quantity keeps four decimal places, for example 12.3456, while the CBS and IBS
            // values below keep two.
            builder.Property(p => p.Quantidade)
                .HasColumnName("Qtde")
                .HasColumnType("decimal(15, 4)");

            builder.Property(p => p.Unidade)
                .HasColumnName("Unidade")
                .HasMaxLength(6)
                .IsUnicode(false)
                .IsFixedLength();

            builder.Property(p => p.ValorCBS)
                .HasColumnName("vCBS")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIBS)
                .HasColumnName("vIBS")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ChaveAcessoNotaReferenciada)
                .HasColumnName("ChaveAcessoRef")
                .HasMaxLength(44)
                .IsUnicode(false);

            builder.Property(p => p.ItemNotaReferenciada)
                .HasColumnName("ItemRef")
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength();

            // Mirrors the relationship declared in the event configuration; the foreign key
            // property must stay the same in both places.
            builder.HasOne(p => p.Evento)
                .WithMany(p => p.Detalhes)
                .HasForeignKey(p => p.IdEventoNotaFiscalEletronica);
        }
    }
}
