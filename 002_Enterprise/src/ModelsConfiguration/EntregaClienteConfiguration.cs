/*
 * Maps the EntregaCliente entity to the entrclicad table, setting column names, lengths, Unicode
 * and fixed-length options, and database defaults for the delivery address fields. Entity
 * Framework uses these settings to build the table shape and SQL types. It also decides which
 * values the database fills in on insert. Most text columns are non-Unicode, and several carry a
 * single-space default instead of allowing empty values.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class EntregaClienteConfiguration : IEntityTypeConfiguration<EntregaCliente>
{
    public void Configure(EntityTypeBuilder<EntregaCliente> builder)
    {
        // Item is the primary key; no value generation is configured for it here.
        builder.ToTable("entrclicad").HasKey(e => e.Item);

        builder.Property(e => e.Item).HasColumnName("item");

        // Endereco is required, but a null value on insert is left out, so the database stores its
        // single-space default.
        builder.Property(e => e.Endereco)
            .IsRequired()
            .HasMaxLength(254)
            .IsUnicode(false)
            .HasColumnName("endentr")
            .HasDefaultValue(" ");

        builder.Property(e => e.NumeroEntrega)
            .HasMaxLength(254)
            .IsUnicode(false)
            .HasColumnName("numentr");

        builder.Property(e => e.NumeroPedido)
            .HasColumnName("numped");

        // Complemento is fixed-length char(40), so a stored value comes back padded with trailing
        // spaces up to 40 characters.
        builder.Property(e => e.Complemento)
            .IsRequired()
            .HasMaxLength(40)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("COMPLENTR")
            .HasDefaultValue(" ");

        builder.Property(e => e.Bairro)
            .IsRequired()
            .HasMaxLength(254)
            .IsUnicode(false)
            .HasColumnName("bairentr")
            .HasDefaultValue(" ");

        builder.Property(e => e.Cidade)
            .HasMaxLength(254)
            .IsUnicode(false)
            .HasColumnName("cidentr")
            .HasDefaultValue(" ");

        // Estado, Cep, Cnpj and InscricaoEstadual are also fixed-length and padded to 2, 8, 18 and
        // 17 characters respectively.
        builder.Property(e => e.Estado)
            .HasMaxLength(2)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("estentr");

        builder.Property(e => e.Cep)
            .HasMaxLength(8)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("cepentr");

        // CodigoFilial is required and has no default, so every insert must supply it.
        builder.Property(e => e.CodigoFilial)
            .IsRequired()
            .HasMaxLength(2)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("filial");

        builder.Property(e => e.Cnpj)
            .HasMaxLength(18)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("cnpjend");

        builder.Property(e => e.InscricaoEstadual)
            .HasMaxLength(17)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("inscrend");

        // When BairroOid is left at its CLR default on insert, the database stores 7 instead.
        builder.Property(e => e.BairroOid)
            .HasColumnName("RBAIRRO")
            .HasDefaultValue(7);

        builder.Property(e => e.ReferenciaEndereco)
            .HasMaxLength(254)
            .IsUnicode(false)
            .HasColumnName("REFERENCIAENDERECO");

        // numeric(1, 0) allows a single digit, 0 to 9.
        builder.Property(e => e.Selecionado)
            .HasColumnType("numeric(1, 0)")
            .HasColumnName("SELECIONADO");

        // TipoEndereco is a fixed char(8) with a single-space default, so an unset value reads
        // back as eight spaces.
        builder.Property(e => e.TipoEndereco)
            .IsRequired()
            .HasMaxLength(8)
            .IsUnicode(false)
            .IsFixedLength()
            .HasColumnName("TIPOENDERECO")
            .HasDefaultValue(" ");
    }
}
