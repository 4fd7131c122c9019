/*
 * Builds the simplified DANFE rows for one note. _Carregar first checks whether the note is
 * outgoing, which decides the note, complement and item tables to join. It then runs one SQL query
 * that returns a record per item, ordered by the company's item-ordering parameter, and appends
 * rows to the Series columns through Adicionar. A filial parameter decides whether every item
 * becomes a row with code, description and quantity, or only the first record is used with those
 * fields blank. All inputs come from the constructor, and the filter, parameter and validation
 * hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Parametro;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// DANFE simplificada (relatório R0002): dados principais da nota e, conforme parâmetro da
/// filial, os produtos.
/// </summary>
[Relatorio("R0002")]
public class DanfeSimplificadoDataSet : Dataset<DanfeSimplificadoDataSet>
{
    private readonly int numeroOrdem;
    /// <summary>
    /// Used twice: to reach the company whose parameter orders the items, and as the key of the
    /// product-highlighting parameter.
    /// </summary>
    private readonly int filialOid;
    /// <summary>
    /// Only affects QuantidadeComercializada, which stays blank when products are not highlighted.
    /// </summary>
    private readonly int numeroCasasDecimaisQuantidade;
    /// <summary>
    /// Attached to the first row only.
    /// </summary>
    private readonly byte[] logotipo;

    /// <summary>
    /// Each Series is one report column. The SQL aliases come from nameof of these properties, but
    /// _Carregar reads the records back with literal key strings, so renaming a property means
    /// changing those reads as well.
    /// </summary>
    [EhSeries] public Series<string> ChaveAcesso { get; set; } = new();
    [EhSeries] public Series<string> CodigoBarras { get; set; } = new();
    [EhSeries] public Series<string> Protocolo { get; set; } = new();
    [EhSeries] public Series<string> RazaoSocialEmitente { get; set; } = new();
    [EhSeries] public Series<string> CnpjEmitente { get; set; } = new();
    [EhSeries] public Series<string> UfEmitente { get; set; } = new();
    [EhSeries] public Series<string> InscricaoEstadualEmitente { get; set; } = new();
    [EhSeries] public Series<string> NumeroDocumentoFiscal { get; set; } = new();
    [EhSeries] public Series<string> Serie { get; set; } = new();
    [EhSeries] public Series<string> TipoDdocumentoFiscal { get; set; } = new();
    [EhSeries] public Series<string> DataHoraEmissao { get; set; } = new();
    [EhSeries] public Series<string> DataSaida { get; set; } = new();
    [EhSeries] public Series<string> NomeDestinatario { get; set; } = new();
    [EhSeries] public Series<string> EnderecoDestinatario { get; set; } = new();
    [EhSeries] public Series<string> BairroDestinario { get; set; } = new();
    [EhSeries] public Series<string> MunicipioDestinatario { get; set; } = new();
    [EhSeries] public Series<string> CnpjCpfDestinatario { get; set; } = new();
    [EhSeries] public Series<string> CepDestinario { get; set; } = new();
    [EhSeries] public Series<string> UfDestinatario { get; set; } = new();
    [EhSeries] public Series<string> InscricaoEstadualDestinatario { get; set; } = new();
    [EhSeries] public Series<string> DescricaoProduto { get; set; } = new();
    [EhSeries] public Series<string> QuantidadeComercializada { get; set; } = new();
    [EhSeries] public Series<string> ValorNotaFiscal { get; set; } = new();
    [EhSeries] public Series<string> NumeroPedido { get; set; } = new();
    [EhSeries] public Series<string> NomeTransportadora { get; set; } = new();
    [EhSeries] public Series<byte[]> Logotipo { get; set; } = new();

    /// <summary>
    /// The base receives null for its other three arguments, so everything _Carregar needs is kept
    /// in the fields set here.
    /// </summary>
    public DanfeSimplificadoDataSet(
        EnterpriseDBContext dbContext,
        int numeroOrdem,
        int filialOid,
        int numeroCasasDecimaisQuantidade,
        byte[] logotipo) : base(dbContext, null, null, null)
    {
        this.dbContext = dbContext;
        this.numeroOrdem = numeroOrdem;
        this.filialOid = filialOid;
        this.numeroCasasDecimaisQuantidade = numeroCasasDecimaisQuantidade;
        this.logotipo = logotipo;
        CodigoMenuAcesso = "";
    }

    public override ResultadoOperacao<DanfeSimplificadoDataSet> _Carregar()
    {
        // Outgoing and incoming notes sit in different tables, so this must run before the SQL
        // text is built.
        bool saida = ConsultasDanfe.NotaEhDeSaida(dbContext, numeroOrdem);
        // The query yields one record per item, with the note-level columns repeated on each. The
        // inner joins drop the note entirely when it lacks a transport row or has no item present
        // in both DadosItemNFE and the note's item table. The left join to ItemFilEst never
        // removes records, and its alias itf is handed to the ordering builder.
        string sql = $@"
            SELECT c.ChaveDeAcessoNFE AS {nameof(ChaveAcesso)}
                , d.xNome AS {nameof(RazaoSocialEmitente)}
                , d.Cnpj AS {nameof(CnpjEmitente)}
                , d.UF AS {nameof(UfEmitente)}
                , d.IE AS {nameof(InscricaoEstadualEmitente)}
                , d.nNF AS {nameof(NumeroDocumentoFiscal)}
                , d.Serie AS {nameof(Serie)}
                , d.TpNF AS {nameof(TipoDdocumentoFiscal)}
                , d.TpEmis
                , d.dEmi AS {nameof(DataHoraEmissao)}
                , d.dSaiEnt AS {nameof(DataSaida)}
                , d.xNomeD AS {nameof(NomeDestinatario)}
                , d.xLgrD
                , d.NroD
                , d.xCplD
                , d.xBairroD AS {nameof(BairroDestinario)}
                , d.xMunD AS {nameof(MunicipioDestinatario)}
                , d.CnpjD AS {nameof(CnpjCpfDestinatario)}
                , d.CepD AS {nameof(CepDestinario)}
                , d.UFD AS {nameof(UfDestinatario)}
                , d.IED AS {nameof(InscricaoEstadualDestinatario)}
                , d.vNF AS {nameof(ValorNotaFiscal)}
                , n.NumPed AS {nameof(NumeroPedido)}
                , dt.xNome AS {nameof(NomeTransportadora)}
                , di.cProd
                , di.xProd
                , di.qCom AS {nameof(QuantidadeComercializada)}
                , c.FlagEmitContingencia
                , c.NumeroProtocolo
                , c.DhProtocolo
                , c.ReciboDpec
                , c.DhReciboDpec
                , d.cMun
                , d.vBc
                , d.vBcSt
            FROM DadosNotaNFE d
                INNER JOIN DadosItemNFE di ON d.NumOrd = di.NumOrd
                INNER JOIN DadosTransporteNFE dt on d.NumOrd = dt.NumOrd
                INNER JOIN {ConsultasDanfe.TabelaDoComplementoDaNota(saida)} c ON d.NumOrd = c.NumOrd
                INNER JOIN {ConsultasDanfe.TabelaDaNota(saida)} n ON n.NumOrd = c.NumOrd
                INNER JOIN {ConsultasDanfe.TabelaDosItensDaNota(saida)} itnf ON di.NumOrd = itnf.NumOrd AND di.nItem = itnf.Item
                LEFT JOIN ItemFilEst itf ON itnf.CodPro = itf.CodPro AND itnf.Filial = itf.Filial
            WHERE n.NumOrd = @numOrd
            ORDER BY {_DefinirColunaOrdenacao(filialOid, dbContext)}";
        // Read before the loop because it sets how many of the returned records become dataset
        // rows.
        bool destacarProdutos = _ObterParametroDanfeSimplificadoDestacarProdutos(filialOid, dbContext);
        // The note number is bound as a parameter; only table names and the ordering column are
        // interpolated into the text.
        List<Dictionary<string, object>> registros = ExecutarSQL.DictAsObject(sql, dbContext, ConsultasDanfe.ParametrosDaNota(numeroOrdem));

        // An empty result still ends in success, with every Series left empty.
        if (registros.Count > 0)
        {
            // Example: a note with three items gives three rows when highlighting is on, and one
            // row built from the first item when it is off.
            for (int index = 0; index < (destacarProdutos ? registros.Count : 1); index++)
            {
                // Note-level fields are the same in every record, so the first record is enough
                // when only one row is emitted.
                Dictionary<string, object> item = registros[index];
                // ChaveAcesso and CodigoBarras come from the same column, once through the
                // access-key formatter and once as a plain string. Protocolo and
                // EnderecoDestinatario receive the whole record instead of a single column.
                Adicionar(new()
                {
                    [nameof(ChaveAcesso)] = FormatadoresDanfe.FormatarChaveAcesso(item["ChaveAcesso"]),
                    [nameof(CodigoBarras)] = FormatadoresDanfe.FormatarString(item["ChaveAcesso"]),
                    [nameof(Protocolo)] = FormatadoresDanfe.FormatarProtocolo(item),
                    [nameof(RazaoSocialEmitente)] = FormatadoresDanfe.FormatarString(item["RazaoSocialEmitente"]),
                    [nameof(CnpjEmitente)] = FormatadoresDanfe.FormatarCnpjCpf(item["CnpjEmitente"]),
                    [nameof(UfEmitente)] = FormatadoresDanfe.FormatarString(item["UfEmitente"]),
                    [nameof(InscricaoEstadualEmitente)] = FormatadoresDanfe.FormatarString(item["InscricaoEstadualEmitente"]),
                    [nameof(NumeroDocumentoFiscal)] = FormatadoresDanfe.FormatarInteiro(item["NumeroDocumentoFiscal"]),
                    [nameof(Serie)] = FormatadoresDanfe.FormatarInteiro(item["Serie"]),
                    [nameof(TipoDdocumentoFiscal)] = FormatadoresDanfe.FormatarInteiro(item["TipoDdocumentoFiscal"]),
                    [nameof(DataHoraEmissao)] = FormatadoresDanfe.FormatarDataHora(item["DataHoraEmissao"], "dd/MM/yyyy HH:mm:ss"),
                    [nameof(DataSaida)] = FormatadoresDanfe.FormatarDataHora(item["DataSaida"], "dd/MM/yyyy"),
                    [nameof(NomeDestinatario)] = FormatadoresDanfe.FormatarString(item["NomeDestinatario"]),
                    [nameof(EnderecoDestinatario)] = FormatadoresDanfe.FormatarEndereco(item),
                    [nameof(BairroDestinario)] = FormatadoresDanfe.FormatarString(item["BairroDestinario"]),
                    [nameof(MunicipioDestinatario)] = FormatadoresDanfe.FormatarString(item["MunicipioDestinatario"]),
                    [nameof(CnpjCpfDestinatario)] = FormatadoresDanfe.FormatarCnpjCpf(item["CnpjCpfDestinatario"]),
                    [nameof(CepDestinario)] = FormatadoresDanfe.FormatarCep(item["CepDestinario"]),
                    [nameof(UfDestinatario)] = FormatadoresDanfe.FormatarString(item["UfDestinatario"]),
                    [nameof(InscricaoEstadualDestinatario)] = FormatadoresDanfe.FormatarString(item["InscricaoEstadualDestinatario"]),
                    [nameof(DescricaoProduto)] = destacarProdutos ? _FormatarDescricaoProduto(item) : string.Empty,
                    [nameof(QuantidadeComercializada)] = destacarProdutos ? FormatadoresDanfe.FormatarQuantidade(item["QuantidadeComercializada"], numeroCasasDecimaisQuantidade) : string.Empty,
                    [nameof(ValorNotaFiscal)] = FormatadoresDanfe.FormatarDinheiro(item["ValorNotaFiscal"]),
                    [nameof(NumeroPedido)] = FormatadoresDanfe.FormatarNumeroPedido(item["NumeroPedido"]),
                    [nameof(NomeTransportadora)] = FormatadoresDanfe.FormatarString(item["NomeTransportadora"]),
                    [nameof(Logotipo)] = index == 0 ? logotipo : null
                });
            }
        }

        return ResultadoOperacao<DanfeSimplificadoDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Coluna de ordenação dos itens conforme o parâmetro de ordenação da empresa da filial.
    /// </summary>
    private static string _DefinirColunaOrdenacao(int filialOid, EnterpriseDBContext dbContext)
    {
        // An unknown filial makes FirstOrDefault return 0, which is then used as the company key
        // for the parameter lookup.
        int empresaOid = dbContext.Filiais.Where(p => p.Oid == filialOid).Select(p => p.EmpresaOid).FirstOrDefault();
        string parametroOrdenacao = _ObterParametroOrdenacaoItemNotaFiscal(empresaOid, dbContext);

        // The aliases di and itf must match the ones in the _Carregar query, or the ORDER BY
        // refers to unknown tables.
        return ConsultasDanfe.ColunaDeOrdenacaoDosItens(parametroOrdenacao, "di", "itf");
    }

    private static string _ObterParametroOrdenacaoItemNotaFiscal(int empresaOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput entrada = new()
        {
            NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.ORDENACAO_ITEM_NF,
            OidItem = empresaOid
        };

        ObterParametroOutput saida = new ObterParametros().Executar(entrada, dbContext, true).RBang();
        // A missing parameter or value becomes an empty string before the ordering column is
        // chosen.
        return saida?.Valor ?? string.Empty;
    }

    private static bool _ObterParametroDanfeSimplificadoDestacarProdutos(int filialOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput entrada = new()
        {
            NomeInterno = "DANFE_SIMPLIFICADO_DESTACAR_PRODUTOS",
            OidItem = filialOid
        };

        ObterParametroOutput saida = new ObterParametros().Executar(entrada, dbContext, true).RBang();
        // Only "S", in any letter case, turns highlighting on; a null output, a null value or any
        // other text means false.
        return saida?.Valor != null && string.Compare(saida.Valor, "S", StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static string _FormatarDescricaoProduto(Dictionary<string, object> item)
    {
        string codigo = FormatadoresDanfe.FormatarString(item["cProd"]);
        string descricao = FormatadoresDanfe.FormatarString(item["xProd"]);

        // The formatted code and description are joined with " - ", so code 123 and description
        // Parafuso become "123 - Parafuso".
        return $"{codigo} - {descricao}";
    }

    protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        // Nothing is checked, so loading always goes ahead.
        erroSistema = null;
        return true;
    }

    /// <summary>
    /// There is nothing to register here, because the note, the filial, the decimal places and the
    /// logo all arrive through the constructor.
    /// </summary>
    protected override void _InicializaFiltros() { }

    protected override void _InicializaParametros() { }
}
