/*
 * Maps the Produto entity onto the legacy PRODUTOCAD table for Entity Framework Core, and EF Core
 * runs Configure once while it builds the model. Each property gets its column name, and many also
 * get a column type, precision, fixed length or database default. Several value converters change
 * the model's decimals and booleans into what the table stores: doubles clamped at zero, "S"/"N"
 * text, or 0/1 decimals. The last step links the product to its complement, its branch stock
 * items, its references and its volumes, all keyed by the product code.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Holds no state and only carries the fluent mapping for Produto, so every rule about columns
    /// and conversions lives in Configure.
    /// </summary>
    public class ProdutoConfiguration : IEntityTypeConfiguration<Produto>
    {
        /// <summary>
        /// Settings run top to bottom on the same builder, and any later call on the same property
        /// adds to the earlier ones.
        /// </summary>
        public void Configure(EntityTypeBuilder<Produto> builder)
        {
            // Codigo is the primary key, so it is also the principal key that every relationship
            // at the end of this method points to.
            builder.ToTable("PRODUTOCAD").HasKey(d => d.Codigo);
            // "varchar" is given with no length here, so the length comes from the provider's
            // default for that type.
            builder.Property(d => d.Codigo).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(d => d.ClasseProduto).HasColumnName("CLASPROD").HasColumnType("varchar");
            builder.Property(d => d.DescricaoCurta).HasColumnName("DESCR").HasColumnType("varchar");
            builder.Property(d => d.Referencia).HasColumnName("CODINTERNO").HasColumnType("varchar");
            // With no column type given, EF Core infers the store type from the property's CLR
            // type.
            builder.Property(d => d.OidFornecedor).HasColumnName("CODFOR");
            builder.Property(d => d.Modelo).HasColumnName("MODELO").HasColumnType("varchar");
            builder.Property(d => d.Tipo).HasColumnName("TIPO").HasColumnType("varchar");
            builder.Property(d => d.Serie).HasColumnName("SERIE").HasColumnType("varchar");
            builder.Property(d => d.OidDisponibilidade).HasColumnName("DISPONIBILIDADE");
            builder.Property(d => d.Unidade1).HasColumnName("UNID1").HasColumnType("varchar");
            builder.Property(d => d.Unidade2).HasColumnName("UNID2").HasColumnType("varchar");
            builder.Property(d => d.Unidade3).HasColumnName("UNID3").HasColumnType("varchar");
            builder.Property(d => d.FatorConversao).HasColumnName("FACONV");
            builder.Property(d => d.FatorConversao3).HasColumnName("FACONV3");
            // The write side stores a positive price as a double, and zero or a negative price as
            // 0. For example, 12.5 is written as 12.5 but -3 is written as 0. The read side turns
            // the stored double back into a decimal with Convert.ToDecimal.
            builder.Property(d => d.PrecoVenda).HasColumnName("PRECOVEN").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.DataCadastro).HasColumnName("DTCADAST");
            // Uses the same clamp as the sale price, so a zero or negative unit weight is saved as
            // 0.
            builder.Property(d => d.PesoUnitario).HasColumnName("PESOUNIT").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.MargemLucro).HasColumnName("MARGEMLUC").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.CodigoMensagem).HasColumnName("CM");
            builder.Property(d => d.CodigoClassificacaoFiscal).HasColumnName("CF");
            builder.Property(d => d.CodigoClassificacaoTributaria).HasColumnName("cCLASSTRIB_CBSIBS");
            // The ICMS base percentage, PIS and COFINS rates below share the same clamp: only
            // values above zero reach the table unchanged.
            builder.Property(d => d.PercentualBaseICMS).HasColumnName("INCICMS").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.AliquotaPis).HasColumnName("PIS").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.AliquotaCofins).HasColumnName("COFINS").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
            builder.Property(d => d.Origem).HasColumnName("ORIGEM");
            builder.Property(d => d.CodigoNCM).HasColumnName("CODIGONCM");
            builder.Property(d => d.CodigoComprador).HasColumnName("COMPRADOR");
            builder.Property(d => d.Status).HasColumnName("STATUS").HasColumnType("varchar");
            builder.Property(d => d.Status2).HasColumnName("STATUS2").HasColumnType("varchar");
            builder.Property(d => d.Status3).HasColumnName("STATUS3").HasColumnType("varchar");
            builder.Property(d => d.Status4).HasColumnName("STATUS4").HasColumnType("varchar");
            builder.Property(d => d.Status5).HasColumnName("STATUS5").HasColumnType("varchar");
            // The label type is clamped like the prices and saved as a double, then read back with
            // Convert.ToInt32, which rounds to the nearest integer with ties going to even. A
            // stored 2.5 comes back as 2 and a stored 3.5 as 4.
            builder.Property(d => d.TipoEtiqueta).HasColumnName("EMISETIQ").HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToInt32(v));
            // True is written as "S" and false as "N". On read, only an exact "S" gives true, so
            // "s", "N", a blank or any other text reads as false.
            builder.Property(d => d.VendaSemQuantidadeDisponivel).HasColumnName("SEMDISP").HasConversion(v => (bool)v ? "S" : "N", v => v == "S");
            // The column's provider type is decimal?. True is written as 1, and false or anything
            // not true is written as 0. On read, a null column counts as 0 and so gives false,
            // while any nonzero value, for example 2, gives true.
            builder.Property(d => d.ConfereProduto).HasColumnName("CONFCODIGO").HasConversion<decimal?>(v => v == true ? Convert.ToDecimal(1) : Convert.ToDecimal(0), v => Convert.ToDecimal(v ?? 0) != 0);
            // A null check digit is written as an empty string. On read, a null column becomes a
            // single space, and any other value is turned into a string.
            builder.Property(d => d.DigitoVerificador).HasColumnName("DV").HasConversion(v => v == null ? string.Empty : v.ToString(), v => v == null ? " " : Convert.ToString(v));
            // Uses the same "S"/"N" scheme as SEMDISP, but the property is converted without a
            // cast.
            builder.Property(d => d.Bloqueado).HasColumnName("BLOQPROD").HasConversion(v => v ? "S" : "N", v => v == "S");
            builder.Property(d => d.DataUtimoReajuste).HasColumnName("DTUltRea");
            builder.Property(e => e.AliquotaIcms).HasColumnName("aliqicms");
            // Precision (1, 0) allows a single digit with no decimals, so only the values -9 to 9
            // fit in this column.
            builder.Property(e => e.CadastroFranquia).HasColumnName("CADASTROFRANQUIA").HasPrecision(1, 0);
            // The column is fixed-length, non-Unicode and 17 characters long.
            builder.Property(e => e.CodigoBarrasEmbalagem).HasColumnName("CODBARRASEMB").HasMaxLength(17).IsUnicode(false).IsFixedLength();
            // The column is required, but a null code on insert is left to the database default of
            // an empty string instead of failing. Fixed length 2 means stored values take exactly
            // two characters.
            builder.Property(e => e.CodigoNatureza).HasColumnName("codnatu").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(2).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.ComissaoVenda).HasColumnName("comisreceb");
            builder.Property(e => e.PercentualComissaoVenda).HasColumnName("comisvenda");
            builder.Property(e => e.ControleLote).HasColumnName("controlelote").HasPrecision(1, 0);
            builder.Property(e => e.CreditoIcms).HasColumnName("CREDITOICMS").HasPrecision(1, 0);
            builder.Property(e => e.CodigoTributarioIss).HasColumnName("Ctiss").HasMaxLength(1).IsUnicode(false);
            builder.Property(e => e.PrecoCustoPartida).HasColumnName("custopart");
            // Precision (15, 2) keeps two decimal places. The same shape is used for the set
            // replacement cost and for difcusto.
            builder.Property(e => e.CustoReposicao).HasColumnName("CUSTOREPOSICAO").HasPrecision(15, 2);
            builder.Property(e => e.CustoReposicaoConjunto).HasColumnName("CUSTOREPOSICAOCONJ").HasPrecision(15, 2);
            builder.Property(e => e.IncorporaDescontoBaseCalculoIcms).HasColumnName("descbasecalc").HasPrecision(1, 0);
            builder.Property(e => e.DescontoEscalonado1).HasColumnName("descescal1");
            builder.Property(e => e.DescontoEscalonado2).HasColumnName("descescal2");
            builder.Property(e => e.DescontoEscalonado3).HasColumnName("descescal3");
            builder.Property(e => e.DescontoMaximo).HasColumnName("descmaximo");
            builder.Property(e => e.Desconto).HasColumnName("descprod");
            // Precision (6, 2) caps these values at 9999.99. The same shape is used for the other
            // expense and percentage columns further down.
            builder.Property(e => e.DespesasVendaUnidade1).HasColumnName("desven1").HasPrecision(6, 2);
            builder.Property(e => e.DespesasVendaUnidade2).HasColumnName("desven2").HasPrecision(6, 2);
            builder.Property(e => e.Difcusto).HasColumnName("difcusto").HasPrecision(15, 2);
            builder.Property(e => e.DataAtualizacaoCusto).HasColumnName("dtatucusto");
            builder.Property(e => e.DataPrecoVenda).HasColumnName("dtprevenf");
            builder.Property(e => e.DataUltimaAtualizacao).HasColumnName("dtultalt");
            builder.Property(e => e.DataUltimaCompra).HasColumnName("dtultcomp");
            builder.Property(e => e.DataValidadePrecoFuturo).HasColumnName("dtvalfut");
            builder.Property(e => e.EntregaFutura).HasColumnName("EntregaFutura");
            // Unlike codnatu, this column is not marked required, but it still gets an
            // empty-string database default when no value is set.
            builder.Property(e => e.CodigoExcecaoTabelaTipi).HasColumnName("EXTIPI").HasMaxLength(3).IsUnicode(false).IsFixedLength().HasDefaultValue(string.Empty);
            builder.Property(e => e.FlagTipoEtiqueta).HasColumnName("flagetiq");
            // Precision (5, 0) holds whole numbers up to 99999.
            builder.Property(e => e.GarantiaFabricante).HasColumnName("GarantiaFabricante").HasPrecision(5, 0);
            builder.Property(e => e.GarantiaVenda).HasColumnName("GarantiaVenda").HasPrecision(5, 0);
            builder.Property(e => e.IcmsUltimaCompra).HasColumnName("icmultcomp");
            builder.Property(e => e.Indexador).HasColumnName("INDEXADOR");
            // This second margin has three decimal places and no converter, unlike MARGEMLUC, so
            // negative values reach the table unchanged.
            builder.Property(e => e.MargemLucro2).HasColumnName("margemluc2").HasPrecision(7, 3);
            builder.Property(e => e.DadosNotaOrigemNF).HasColumnName("MENSORIGEM");
            builder.Property(e => e.Montagem).HasColumnName("montagem").HasMaxLength(1).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.Mostramarkup).HasColumnName("MOSTRAMARKUP").HasPrecision(1, 0);
            builder.Property(e => e.Nrodia1).HasColumnName("nrodia1");
            builder.Property(e => e.Nrodia2).HasColumnName("nrodia2");
            builder.Property(e => e.Nrodia3).HasColumnName("nrodia3");
            // The nine account-number columns from numconta to numconta9 share one shape:
            // required, fixed length 14, non-Unicode, and an empty-string database default.
            builder.Property(e => e.NumeroConta).HasColumnName("numconta").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta2).HasColumnName("numconta2").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta3).HasColumnName("numconta3").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta4).HasColumnName("numconta4").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta5).HasColumnName("numconta5").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta6).HasColumnName("numconta6").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta7).HasColumnName("numconta7").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta8).HasColumnName("numconta8").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeroConta9).HasColumnName("numconta9").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(14).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.NumeracaoSerial).HasColumnName("NumeracaoSerial");
            builder.Property(e => e.NumeroRegistro).HasColumnName("NUMEROREGISTRO").HasMaxLength(40).IsUnicode(false);
            // The family, line and measure OIDs and Ordemservico default to 0 in the database when
            // inserted with their CLR default.
            builder.Property(e => e.FamiliaOid).HasColumnName("OIDFamilia").HasDefaultValue(0);
            builder.Property(e => e.LinhaOid).HasColumnName("OIDlinha").HasDefaultValue(0);
            builder.Property(e => e.MedidaOid).HasColumnName("OIDMedida").HasDefaultValue(0);
            builder.Property(e => e.OrdemServico).HasColumnName("Ordemservico").HasDefaultValue(0);
            builder.Property(e => e.OrdemListaPreco).HasColumnName("ordemlista").IsRequired().HasDefaultValue(string.Empty)
                .HasMaxLength(5).IsUnicode(false).IsFixedLength();
            builder.Property(e => e.OutrasDespesas).HasColumnName("outrven").HasPrecision(6, 2);
            builder.Property(e => e.NumeroPaginaListaPreco).HasColumnName("paglista");
            // The database default is 7. For a non-nullable numeric property, EF Core sends no
            // value when the property holds its CLR default, so an insert with 0 ends up storing
            // 7.
            builder.Property(e => e.PaisOrigemOid).HasColumnName("PAISORIGEM").HasDefaultValue(7);
            builder.Property(e => e.PercentualServico).HasColumnName("PercServico").HasPrecision(6, 2);
            builder.Property(e => e.PercentualIss).HasColumnName("Perciss").HasPrecision(6, 2);
            builder.Property(e => e.PercentualValorServico).HasColumnName("percvalserv").HasPrecision(6, 2);
            builder.Property(e => e.PermiteMostruario).HasColumnName("PERMITEMOSTRUARIO").HasPrecision(1, 0);
            builder.Property(e => e.PrecoVendaMoeda2Unidade2).HasColumnName("prec2ven2");
            builder.Property(e => e.PrecoVendaMoeda2).HasColumnName("preco2ven");
            builder.Property(e => e.PrecoUnitarioUltimaCompra).HasColumnName("precocomp");
            builder.Property(e => e.PrecoCompraUnidade2).HasColumnName("precocomp2");
            builder.Property(e => e.PrecoCompraAtual).HasColumnName("precomatu");
            builder.Property(e => e.PrecoCompraFutura).HasColumnName("precomfut");
            // This converter turns the decimal into a double with no clamp, so a negative price
            // such as -3 is stored as -3.0, unlike PRECOVEN.
            builder.Property(e => e.PrecoVendaUnidade2)
                .HasConversion(to => Convert.ToDouble(to), from => Convert.ToDecimal(from))
                .HasColumnName("precoven2");
            builder.Property(e => e.Precustdol).HasColumnName("Precustdol");
            builder.Property(e => e.PrecoVendaAnterior).HasColumnName("prevenant");
            builder.Property(e => e.PrecoVendaFutura).HasColumnName("prevenfut");
            // Precision (6, 0) allows whole quantities up to 999999, and QTVOLUME uses the same
            // limit.
            builder.Property(e => e.Qtembalagem).HasColumnName("QTEMBALAGEM").HasPrecision(6, 0);
            builder.Property(e => e.QuantidadeFiscal).HasColumnName("qtfiscal");
            builder.Property(e => e.QuantidadeReal).HasColumnName("qtreal");
            builder.Property(e => e.QuantidadeUltimaCompra).HasColumnName("qtultcomp");
            builder.Property(e => e.Qtvolume).HasColumnName("QTVOLUME").HasPrecision(6, 0);
            builder.Property(e => e.PercentualAcrescimoSubstituicaoTributariaCompra).HasColumnName("substrib");
            // Only the sale-side substitution percentage has precision (6, 2); the purchase-side
            // column above takes the store type inferred from its property.
            builder.Property(e => e.PercentualAcrescimoSubstituicaoTributariaVenda).HasColumnName("substrsai")
                .HasPrecision(6, 2);
            builder.Property(e => e.TaxaCalculoCustoPartida).HasColumnName("taxacusto");
            builder.Property(e => e.TemEstocagem).HasColumnName("TEMESTOCAGEM").HasPrecision(1, 0);
            // Text emission is saved as "S" or "N", and only an exact "S" reads back as true.
            builder.Property(e => e.UtilizaEmissaoTextoTecnico).HasColumnName("textonf")
                .HasConversion(to => to ? "S" : "N", from => from == "S");
            builder.Property(e => e.TextoPadrao).HasColumnName("TextoPadrao").HasMaxLength(5).IsUnicode(false)
                .IsFixedLength();
            builder.Property(e => e.ValorServico).HasColumnName("ValorServico");
            // The product's own key Codigo is also the foreign key to Complemento, so a product
            // finds its complement through the same code. WithMany() is given no inverse
            // navigation.
            builder.HasOne(d => d.Complemento).WithMany().HasForeignKey(d => d.Codigo);

            // This is the only relationship here with a navigation back to the product: each
            // branch stock item reaches its Produto through CodigoProduto.
            builder.HasMany(d => d.ItensFiliaisEstoques).WithOne(d => d.Produto).HasForeignKey(d => d.CodigoProduto);
            // References and volumes point to the product through CodigoProduto but expose no
            // navigation back to Produto.
            builder.HasMany(d => d.Referencias).WithOne().HasForeignKey(d => d.CodigoProduto);
            builder.HasMany(d => d.VolumesProdutos).WithOne().HasForeignKey(d => d.CodigoProduto);
        }
    }
}
