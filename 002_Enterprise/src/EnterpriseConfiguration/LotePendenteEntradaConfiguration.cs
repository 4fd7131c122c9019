/*
 * Maps pending lot entries to the LotesPendentesEntrada table, keyed by entry order number and
 * entry item together. It configures fixed-length non-Unicode text columns, database defaults and
 * a converter for the pending flag.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class LotePendenteEntradaConfiguration : IEntityTypeConfiguration<LotePendenteEntrada>
{
    public void Configure(EntityTypeBuilder<LotePendenteEntrada> builder)
    {
        builder.ToTable("LotesPendentesEntrada")
            .HasKey(e => new { e.NumeroOrdemEntrada, e.ItemEntrada });

        builder.Property(e => e.NumeroOrdemEntrada).HasColumnName("NumOrdEntrada");

        builder.Property(e => e.ItemEntrada)
            .IsFixedLength()
            .HasMaxLength(5)
            .IsUnicode(false)
            .HasDefaultValue(" ")
            .HasColumnName("ItemEntrada");

        // With a database default, EF Core leaves this column out of the INSERT when the property
        // still holds its CLR default, so the database default is stored instead; the same applies
        // to the other defaulted columns here.
        builder.Property(e => e.ItemPedido)
            .IsRequired()
            .HasDefaultValue(0x07)
            .HasColumnName("ItemPedido");

        builder.Property(e => e.NumeroPedido)
            .IsRequired()
            .HasDefaultValue(0x07)
            .HasColumnName("NumPed");
        
         builder.Property(e => e.CodigoProduto)
            .IsRequired()
            .IsFixedLength()
            .HasMaxLength(5)
            .IsUnicode(false)
            .HasDefaultValue(" ")
            .HasColumnName("CodPro");

        builder.Property(e => e.CodigoFilialPendente)
            .IsRequired()
            .IsFixedLength()
            .HasMaxLength(2)
            .IsUnicode(false)
            .HasDefaultValue(" ")
            .HasColumnName("FilialPendente");

        // Stores true as 1 and false as 0 in a decimal column; on read, only exactly 1 becomes
        // true.
        builder.Property(e => e.Pendente)
            .IsRequired()
            .HasColumnName("Pendente")
            .HasConversion(to => (decimal)(to ? 1 : 0), from => from == 1);
    }
}
