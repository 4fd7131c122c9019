/*
 * Maps the ProdutoComplemento entity onto the COMPLEMENTOPRODUTO table for Entity Framework Core,
 * with one row per product code. Configure sets column names, types, precisions and defaults, and
 * converts boolean flags and one enum to and from numeric columns. Two different read rules are
 * used for the flags: some treat any nonzero value as true, while others keep a missing value as
 * null and treat only exactly 1 as true. The call to OnConfigurePartial comes last, so mappings
 * added in another part of this partial class are applied after these and can override them.
 */
namespace Enterprise.Models.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.ChangeTracking;

public partial class ProdutoComplementoConfiguration : IEntityTypeConfiguration<ProdutoComplemento>
{
    public void Configure(EntityTypeBuilder<ProdutoComplemento> builder)
    {
        // CodigoProduto is the primary key, so each product code has at most one complement row.
        builder
            .ToTable("COMPLEMENTOPRODUTO")
            .HasKey(d => d.CodigoProduto);
            
        builder.Property(d => d.DescricaoLonga)
            .HasColumnName("DESCRICAOLONGA");

        builder.Property(d => d.CodigoProduto)
            .HasColumnName("CodPro")
            .HasColumnType("varchar");
        
        builder.Property(d => d.CodigoProdutoNoFabricante)
            .HasColumnName("CODPROFABRICANTE");

        // True writes 1 and false writes 0. On read, null or 0 becomes false and any other value
        // becomes true, so a stored 2 reads as true.
        builder.Property(d => d.BloqueiaCadastroECommerce)
            .HasConversion<decimal?>(
                writeValue => writeValue == true ? 1m : 0m,
                readValue => (readValue ?? 0m) != 0m)
            .HasColumnName("BLOQUEIAECOMMERCE");

        // Uses the same rule as BloqueiaCadastroECommerce: any nonzero value reads as true.
        builder.Property(d => d.BoqueiaCodigoBarrasCaixa)
            .HasConversion<decimal?>(
                writeValue => writeValue == true ? 1m : 0m,
                readValue => (readValue ?? 0m) != 0m)
            .HasColumnName("BloqCodBarrasCaixa");

        // Unlike the flags above, a null column reads back as null, and only exactly 1 reads as
        // true. A stored 2 reads as false.
        builder.Property(d => d.BloquearEncomenda)
            .HasConversion<decimal?>(
                to => to == true ? 1 : 0,
                from => from.HasValue ? (bool?)(from == 1) : null)
            .HasColumnName("BLOQUEARENCOMENDA");

        // Uses the same nullable rule as BloquearEncomenda: null stays null and only 1 is true.
        builder.Property(d => d.BloqueiaDevolucao)
            .HasConversion<decimal?>(
                to => to == true ? 1 : 0,
                from => from.HasValue ? (bool?)(from == 1) : null)
            .HasColumnName("BLOQUEIADEVOLUCAO");

        builder.Property(d => d.UnidadePreferencialCompra)
            .HasColumnName("UNIDCOMPRA");

        builder.Property(d => d.PesoBruto)
            .HasPrecision(11, 4)
            .HasColumnName("PESOBRUTO");

        builder.Property(d => d.VendaMinima)
            .HasPrecision(18, 3)
            .HasColumnName("VENDAMINIMA");

        builder.Property(d => d.CodigoCEST)
            .HasColumnName("CODIGOCEST");

        builder.Property(d => d.MetodoCalculoFrete)
            .HasColumnName("MetodoCalculoFrete");

        builder.Property(d => d.Origem)
            .HasColumnName("ORIGEM");

        builder.Property(d => d.CodigoBeneficioFiscal)
            .HasColumnName("CBENEF");

        builder.Property(d => d.CodigoFilialRetiradaPreferencial)
            .HasColumnName("FILIALRETIRADA");

        builder.Property(d => d.OidFilialRetiraDefault)
            .HasColumnName("FILIALRETIRADADEFAULT");

        builder.Property(d => d.TipoEntrega)
            .HasColumnName("TIPOENTREGA");

        // The enum is stored as its integer value in a decimal column. On read, the decimal is
        // cast to int before the enum cast, which truncates toward zero, so 1.7 becomes member 1.
        builder.Property(d => d.DigitarQuantidadeItensNoCaixa)
            .HasColumnName("DIGITAQTDECAIXA")
            .HasConversion<decimal>(t => (int) t, t => (DigitacaoQuantidadeItensCaixa) ((int)t));

        builder.Property(d => d.OidSistemaTintometrico)
            .HasColumnName("SISTEMATINTOMETRICO");

        builder.Property(d => d.TipoComponenteTintometrico)
            .HasColumnName("TIPOCOMPONENTE");

        builder.Property(d => d.CodigoComponenteTintometrico)
            .HasColumnName("CODCOMPONENTE");

        builder.Property(d => d.CodigoEmbalagemTintometrico)
            .HasColumnName("CODEMBALAGEM");

        builder.Property(d => d.CodigoColecaoTintometrico)
            .HasColumnName("CODCOLECAO");

        builder.Property(d => d.QuantidadeMinimaAmostra)
            .HasPrecision(15,3)
            .HasColumnName("QuantidadeMinimaAmostra");

        // The column is an int, but the read side compares against decimal zero. Any nonzero
        // integer reads as true.
        builder.Property(d => d.ExportaSite)
            .HasConversion<int?>(writeValue => writeValue == true ? 1 : 0, readValue => (readValue ?? 0m) != 0m)
            .HasColumnName("EXPORTASITE");

        // The column has a database default of 0, which applies when an insert does not supply
        // this column.
        builder.Property(d => d.CodigoANP)
            .HasPrecision(9, 0)
            .HasDefaultValue(0m)
            .HasColumnName("CODIGOANP");

        builder.Property(d => d.PercentualGLP)
            .HasPrecision(5, 2)
            .HasColumnName("PGLP");

        builder.Property(d => d.PercentualGNN)
            .HasPrecision(5, 2)
            .HasColumnName("PGNN");

        builder.Property(d => d.PercentualGNI)
            .HasPrecision(5, 2)
            .HasColumnName("PGNI");

        builder.Property(d => d.ValorPartida)
            .HasPrecision(15, 2)
            .HasColumnName("VPARTIDA");

        builder.Property(d => d.PercentualADRemIcms)
            .HasPrecision(7, 4)
            .HasColumnName("ADREMICMS");

        // Required, non-Unicode column of exactly 3 characters. The database default is a single
        // space, padded to the fixed length.
        builder.Property(d => d.Unidade4)
            .IsRequired(required: true)
            .IsUnicode(unicode: false)
            .HasMaxLength(3)
            .IsFixedLength(fixedLength: true)
            .HasDefaultValue(" ")
            .HasColumnName("Unid4");

        builder.Property(d => d.FatorConversao4)
            .HasPrecision(15, 8)
            .HasColumnName("FaConv4");

        // The full column type string is given here instead of using HasPrecision, but both forms
        // produce a decimal with 7 digits and 4 after the point.
        builder.Property(d => d.PercentualAdRemCBS)
            .HasColumnType("decimal(7, 4)")
            .HasColumnName("AdRemCBS");

        builder.Property(d => d.PercentualAdRemIBS)
            .HasColumnType("decimal(7, 4)")
            .HasColumnName("AdRemIBS");

        // The column is numeric(1,0), so it holds only one digit. Reads use the nullable rule:
        // null stays null and only 1 is true.
        builder.Property(d => d.UtilizaUnidadeComercialTributavel)
            .HasColumnType("numeric(1, 0)")
            .HasConversion<decimal?>(
                to => to == true ? 1 : 0,
                from => from.HasValue ? (bool?)(from == 1) : null)
            .HasColumnName("UtilizaUnidComercialTrib");

        builder.Property(d => d.Pontuacao)
            .HasDefaultValue(0)
            .HasColumnName("Pontuacao");

        OnConfigurePartial(builder);
    }

    /// <summary>
    /// If no other part of the class declares a body for this method, the call in Configure does
    /// nothing.
    /// </summary>
    partial void OnConfigurePartial(EntityTypeBuilder<ProdutoComplemento> builder);
}
