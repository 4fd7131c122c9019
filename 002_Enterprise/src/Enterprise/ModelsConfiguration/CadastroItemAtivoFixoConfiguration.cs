/*
 * Maps the CadastroItemAtivoFixo entity onto the CADITEMATF table for Entity Framework Core. It
 * sets the table name, a two-column key, and each property's column name, SQL type, length and
 * database default. EF Core calls Configure while it builds the model for a context that applies
 * this configuration, and the result drives both queries and migrations. Several flags are stored
 * as "S"/"N" text, 1/0 integers, decimals or a byte, so the conversions here decide how existing
 * rows read back into the entity.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class CadastroItemAtivoFixoConfiguration : IEntityTypeConfiguration<CadastroItemAtivoFixo>
{
    public void Configure(EntityTypeBuilder<CadastroItemAtivoFixo> builder)
    {
        builder.ToTable("CADITEMATF");

        // The key is the pair of branch and asset code, so the same CodigoPatrimonio may occur
        // once per CodigoFilial but never twice in one branch.
        builder.HasKey(e => new
        {
            e.CodigoFilial,
            e.CodigoPatrimonio
        });

        // Fixed-length non-Unicode strings map to char(n), so a shorter value is padded with
        // spaces to n characters in the database. The single-space default is used only when EF
        // omits the column from an INSERT, which happens when the property still holds its CLR
        // default.
        builder.Property(e => e.CodigoPatrimonio)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(15)
            .HasDefaultValue(" ")
            .HasColumnName("CODPATRI");

        builder.Property(e => e.CodigoFilial)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(2)
            .HasDefaultValue(" ")
            .HasColumnName("FILIAL");

        // Required with no default, so the column is NOT NULL and the value must be set before
        // SaveChanges or the insert fails.
        builder.Property(e => e.Descricao)
            .IsRequired()
            .IsUnicode(false)
            .HasMaxLength(254)
            .HasColumnName("DESCR");

        // The empty-string default in a char(20) column is stored as twenty spaces.
        builder.Property(e => e.IdentificacaoItem)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(20)
            .HasDefaultValue(string.Empty)
            .HasColumnName("IDENTIFI");

        builder.Property(e => e.CodigoPatrimonioAnexado)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(15)
            .HasDefaultValue(string.Empty)
            .HasColumnName("CODANEXO");

        builder.Property(e => e.Observacao)
            .IsUnicode(false)
            .HasMaxLength(254)
            .HasDefaultValue(string.Empty)
            .HasColumnName("OBSERVACAO");

        // When the property holds its CLR default, EF leaves the column out of the INSERT and the
        // database writes 7 instead. The other Oid columns below with HasDefaultValue(7) behave
        // the same way.
        builder.Property(e => e.TipoBemOid)
            .HasDefaultValue(7)
            .HasColumnName("TIPO");

        builder.Property(e => e.PropriedadeOid)
            .HasDefaultValue(7)
            .HasColumnName("CODPROP");

        builder.Property(e => e.LocalFisicoOid)
            .HasDefaultValue(7)
            .HasColumnName("CODLOC");

        builder.Property(e => e.NumeroFabricacao)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(15)
            .HasDefaultValue(string.Empty)
            .HasColumnName("NROFABR");

        builder.Property(e => e.NumeroNotaFiscal)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(13)
            .HasDefaultValue(string.Empty)
            .HasColumnName("NRONOTAF");

        builder.Property(e => e.FornecedorOid)
            .HasDefaultValue(7)
            .HasColumnName("CODFOR");

        builder.Property(e => e.NomeFornecedor)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(30)
            .HasDefaultValue(string.Empty)
            .HasColumnName("NOME");

        // No default is configured, so an unset date is sent as whatever the property holds.
        builder.Property(e => e.DataAquisicao)
            .HasColumnType("datetime")
            .HasColumnName("DATAAQ");

        // numeric(4, 0) holds whole numbers of at most four digits, so the largest quantity that
        // fits is 9999.
        builder.Property(e => e.QuantidadeAdquirida)
            .HasColumnType("numeric(4, 0)")
            .HasDefaultValue(0m)
            .HasColumnName("QUANTID");

        // numeric(17, 4) allows 13 digits before the decimal point and 4 after it.
        builder.Property(e => e.ValorAquisicao)
            .HasColumnType("numeric(17, 4)")
            .HasDefaultValue(0m)
            .HasColumnName("VALORAQ");

        builder.Property(e => e.DataVencimentoSeguro)
            .HasColumnType("datetime")
            .HasColumnName("DATASEG");

        builder.Property(e => e.PlanoContaContabilOid)
            .HasDefaultValue(7)
            .HasColumnName("PLANOCTA");

        builder.Property(e => e.ContaPlanoContaContabilOid)
            .HasDefaultValue(7)
            .HasColumnName("NUMCONTA");

        builder.Property(e => e.PlanoContaGerencialOid)
            .HasDefaultValue(7)
            .HasColumnName("PLANOGER");

        builder.Property(e => e.ContaPlanoContaGerencialOid)
            .HasDefaultValue(7)
            .HasColumnName("CCUSTO");

        // numeric(6, 2) caps each of the five rates at 9999.99, with two decimal places.
        builder.Property(e => e.TaxaDepreciacaoMoeda1)
            .HasColumnType("numeric(6, 2)")
            .HasDefaultValue(0m)
            .HasColumnName("Taxareal1");

        builder.Property(e => e.TaxaDepreciacaoMoeda2)
            .HasColumnType("numeric(6, 2)")
            .HasDefaultValue(0m)
            .HasColumnName("Taxareal2");

        builder.Property(e => e.TaxaDepreciacaoMoeda3)
            .HasColumnType("numeric(6, 2)")
            .HasDefaultValue(0m)
            .HasColumnName("Taxareal3");

        builder.Property(e => e.TaxaDepreciacaoMoeda4)
            .HasColumnType("numeric(6, 2)")
            .HasDefaultValue(0m)
            .HasColumnName("Taxareal4");

        builder.Property(e => e.TaxaDepreciacaoMoeda5)
            .HasColumnType("numeric(6, 2)")
            .HasDefaultValue(0m)
            .HasColumnName("Taxareal5");

        // Writing turns true into "S", false into "N" and null into null. Reading returns true
        // only for exactly "S", so "N", "s" or any other non-null text comes back as false.
        builder.Property(e => e.ItemReavaliacao)
            .HasDefaultValue(false)
            .HasConversion(to => to.HasValue ? (to.Value ? "S" : "N") : null,
                from => from != null ? from == "S" : default(bool?))
            .HasColumnName("ITEMREAV");

        builder.Property(e => e.DataIncorporacao)
            .HasColumnType("datetime")
            .HasColumnName("datainc");

        builder.Property(e => e.DataInicioDepreciacao)
            .HasColumnType("datetime")
            .HasColumnName("dataindep");

        // Uses the same S/N mapping as ITEMREAV, so only an exact "S" reads as true.
        builder.Property(e => e.CorrecaoMonetaria)
            .HasDefaultValue(false)
            .HasConversion(to => to.HasValue ? (to.Value ? "S" : "N") : null,
                from => from != null ? from == "S" : default(bool?))
            .HasColumnName("correcao");

        builder.Property(e => e.ValorCorrecaoMonetariaAno)
            .HasColumnType("numeric(17, 4)")
            .HasColumnName("valorcor");

        builder.Property(e => e.TipoLancamentoIncorporacao)
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(1)
            .HasDefaultValue(string.Empty)
            .HasColumnName("tipolanc");

        builder.Property(e => e.ValorCorrecaoMonetariaDepreciadaAno)
            .HasColumnType("numeric(17, 4)")
            .HasColumnName("valorcorre");

        builder.Property(e => e.ContaContabilContraPartidaCorrecaoMonetariaOid)
            .HasDefaultValue(7)
            .HasColumnName("contrapcm");

        builder.Property(e => e.ContaContabilContraPartidaDepreciacaoOid)
            .HasDefaultValue(7)
            .HasColumnName("contrapre");

        builder.Property(e => e.ContaContabilContraPartidaCorrecaoMonetariaDepreciacao)
            .HasDefaultValue(7)
            .HasColumnName("contrapcd");

        builder.Property(e => e.DataRealizacaoTotal)
            .HasColumnType("datetime")
            .HasColumnName("datareal");

        builder.Property(e => e.ControlePatrimonio)
            .HasDefaultValue(0)
            .HasColumnName("controlepatrimonio");

        builder.Property(e => e.NumeroOrdem)
            .HasColumnName("NumOrd");

        // NOT NULL with an empty-string default, so an insert that omits the value stores five
        // spaces in this char(5) column.
        builder.Property(e => e.CodigoProduto)
            .IsRequired()
            .IsUnicode(false)
            .IsFixedLength()
            .HasMaxLength(5)
            .HasDefaultValue(string.Empty)
            .HasColumnName("CodText");

        // Variable-length with a maximum of 254 characters, so unlike the char columns, stored
        // values are not padded.
        builder.Property(e => e.Utilizacao)
            .IsRequired()
            .IsUnicode(false)
            .HasMaxLength(254)
            .HasDefaultValue(string.Empty)
            .HasColumnName("Utilizacao");

        builder.Property(e => e.VidaUtil)
            .HasColumnName("VidaUtil");

        builder.Property(e => e.Sequencial)
            .HasColumnName("Sequencial");

        // The four tax amounts use numeric(10, 2), which allows up to 99999999.99, and have no
        // defaults.
        builder.Property(e => e.ValorIcms)
            .HasColumnType("numeric(10, 2)")
            .HasColumnName("ValICMS");

        builder.Property(e => e.ValorIcmsFrete)
            .HasColumnType("numeric(10, 2)")
            .HasColumnName("ValICMSFrete");

        builder.Property(e => e.DiferencialAliquota)
            .HasColumnType("numeric(10, 2)")
            .HasColumnName("DiferencialAliquota");

        builder.Property(e => e.ValorIcmsSubstituicaoTributaria)
            .HasColumnType("numeric(10, 2)")
            .HasColumnName("ValICMS_ST");

        builder.Property(e => e.NumeroParcelasCiap)
            .HasColumnName("NumeroParcelasCIAP");

        builder.Property(e => e.UltimaParcelaCiap)
            .HasColumnName("UltimaParcelaCIAP");

        // A non-nullable bool stored as an integer: true is written as 1 and false as 0. On read,
        // any value other than 1, such as 2, becomes false.
        builder.Property(e => e.BaixaCiap)
            .HasColumnName("BaixaCIAP")
            .HasConversion(to => to ? 1 : 0, from => from == 1);

        // A nullable bool stored as a decimal. Null is stored as null, and on read only exactly 1
        // is true, so 1.0 gives true while 0.5 or 2 give false.
        builder.Property(e => e.PatrimonioBaixado)
            .HasDefaultValue(false)
            .HasConversion(to => to.HasValue ? (decimal?)(to.Value ? 1 : 0) : null,
                from => from.HasValue ? from.Value == 1m : default(bool?))
            .HasColumnName("BAIXAPATRIMONIO");

        builder.Property(e => e.ValorFreteItem)
            .HasColumnType("numeric(10, 2)")
            .HasColumnName("VlrFreteItem");

        // The enum is stored as its byte value, and the cast back keeps the raw number, so a
        // stored byte with no named member still reads as that numeric enum value. Manual is the
        // database default when EF omits the column.
        builder.Property(e => e.FlagCriacao)
            .HasDefaultValue(CreditoIcmsAtivoPermanenteFlagCriacao.Manual)
            .HasColumnName("FlagCriacao")
            .HasConversion(from => from.HasValue ? (byte?)from.Value : default,
                from => from.HasValue ? (CreditoIcmsAtivoPermanenteFlagCriacao?)from.Value : default);

        // The three CIAP account columns have only a name mapping, so their SQL types and
        // nullability come from EF Core conventions for the property types.
        builder.Property(e => e.ContaCreditoCiapOid)
            .HasColumnName("OIDContaCreditoCIAP");

        builder.Property(e => e.ContaDebitoCiapOid)
            .HasColumnName("OIDContaDebitoCIAP");

        builder.Property(e => e.ContaGerencialCiapOid)
            .HasColumnName("OIDContaGerencialCIAP");
    }
}
