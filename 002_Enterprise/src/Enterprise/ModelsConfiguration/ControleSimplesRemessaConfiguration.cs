/*
 * Maps the ControleSimplesRemessa entity onto the CONTROLESIMPLESREMESSA table for EF Core. It
 * sets a two-part key, renames properties to the legacy column names, and gives several columns
 * fixed-length non-Unicode storage or database defaults.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ControleSimplesRemessaConfiguration : IEntityTypeConfiguration<ControleSimplesRemessa>
    {
        public void Configure(EntityTypeBuilder<ControleSimplesRemessa> builder)
        {
            builder.ToTable("CONTROLESIMPLESREMESSA");
            // A row is identified by the pair NumeroOrdem plus Item, so one order number can
            // appear once per item. NumeroOrdem has no explicit mapping, so its column name comes
            // from convention.
            builder.HasKey(e => new { e.NumeroOrdem, e.Item });
            // Although Item is part of the key, it stores at most 5 non-Unicode characters padded
            // to fixed length, with a single space as its database default.
            builder.Property(e => e.Item)
                .HasColumnName("Item")
                .HasMaxLength(5)
                .IsUnicode(false)
                .HasDefaultValue(" ")
                .IsFixedLength(true);
            builder.Property(e => e.CodigoProduto)
                .HasColumnName("Codpro")
                .IsRequired()
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength(true);
            builder.Property(e => e.Data)
                .HasColumnName("Data")
                .HasColumnType("datetime");
            // With HasDefaultValue, EF Core leaves this column out of the INSERT when the property
            // holds its CLR default, and the database default fills it in.
            builder.Property(e => e.NumeroOrdemRemessa)
                .HasColumnName("NumordRemessa")
                .HasDefaultValue(0);
            builder.Property(e => e.Observacao)
                .HasColumnName("Observacao")
                .HasMaxLength(254)
                .IsUnicode(false)
                .HasDefaultValue(" ");
            // numeric(13, 3) keeps three decimals and ten integer digits, so 1234567.125 fits but
            // a fourth decimal does not.
            builder.Property(e => e.Quantidade)
                .HasColumnName("Quantidade")
                .HasColumnType("numeric(13, 3)");
            builder.Property(e => e.ItemPedido)
                .HasColumnName("rItemPedido")
                .HasDefaultValue(0);
            // These two properties get only a column rename, so their type and nullability follow
            // EF Core conventions.
            builder.Property(e => e.MotivoOid)
                .HasColumnName("rMotivo");
            builder.Property(e => e.NumeroOrdemVenda)
                .HasColumnName("rNOrdVenda");
            builder.Property(e => e.NumeroLista)
                .HasColumnName("rNumeroLista")
                .HasDefaultValue(0);
        }
    }
}
