/*
 * Builds the pending-purchases report for sales orders whose items still have to be bought. It
 * validates the date range, wraps the raw filters into typed filter objects, turns those into
 * display strings for the report header, then runs one SQL query and works out how much of each
 * item must still be purchased. _InicializaParametros dereferences the filter objects that
 * _InicializaFiltros creates, so it must run after it, and the SQL builders used by _Carregar read
 * the same objects. Loaded rows pass through VerificarNecessidade and then to
 * CarregarDadosDeRetornoDoDataSet, which subclasses override to publish either the rows themselves
 * or a grouped summary.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using static Enterprise.Utils.Parametros.ControleDeEstoque;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Compras.ComprasPendentes;

public abstract class ComprasPendentesDataSet : Dataset<ComprasPendentesDataSet>
{
    public ComprasPendentesDataSet(EnterpriseDBContext dbContext, object filtros, ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        CodigoMenuAcesso = "7";
    }

    /// <summary>
    /// Hook that receives the rows left after the shortfall calculation; the base implementation
    /// ignores them, so each concrete report overrides it to fill its output.
    /// </summary>
    protected virtual void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendente> dados)
    {   
    }

    public FiltroIn<string[]> Filiais { get; set; }
    public FiltroIn<string[]> Vendedores { get; set; }
    public FiltroIn<int[]> Fornecedores { get; set; }
    public FiltroIn<string[]> Compradores { get; set; }
    public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
    public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
    public FiltroIgual<string> ImprimeCustoUltimaCompra { get; set; }
    public FiltroIgual<string> AbaterReservasDeDeposito { get; set; }
    public FiltroIgual<string> ConsiderarPedidosDeTransferencia { get; set; }
    public FiltroIgual<string> OrdemRelatorio { get; set; }
    public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
    /// <summary>
    /// The Parametro* strings are header texts derived from the filters in _InicializaParametros,
    /// mostly "Sim"/"Não" flags plus readable lists of the selected names.
    /// </summary>
    [Parametro]
    public string ParametroFilial { get; set; }
    [Parametro]
    public string ParametroVendedores { get; set; }
    [Parametro]
    public string ParametroFornecedores { get; set; }
    [Parametro]
    public string ParametroCompradores { get; set; }
    [Parametro]
    public string ParametroPeriodo { get; set; }
    [Parametro]
    public string ParametroImprimeCustoUltimaCompra { get; set; }
    [Parametro]
    public string ParametroAbaterReservasDeDeposito { get; set; }
    [Parametro]
    public string ParametroConsiderarPedidosDeTransferencia { get; set; }
    [Parametro]
    public string ParametroOrdemRelatorio { get; set; }
    [Parametro]
    public string ParametroImprimirDescricaoLonga { get; set; }
    [Parametro]
    public string ParametroListaFiliais { get; set; }
    [Parametro]
    public string ParametroListaFornecedores { get; set; }
    [Parametro]
    public string ParametroListaVendedores { get; set; }
    [Parametro]
    public string ParametroListaCompradores { get; set; }

    protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
    {
        erroSistema = null;

        // The cast yields null when Filtros is null, which the first rule of the pipeline catches;
        // a Filtros of any other type makes the cast throw instead.
        var filtrosDataset = (FiltrosComprasPendentesAnalitico)Filtros;

        var validacao = new PipelineValidacoes<FiltrosComprasPendentesAnalitico>(filtrosDataset)
            .Adicionar(p => p != null, "Filtros de entrada inválidos.")
            .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataInicial), "Informe a Data Inicial.")
            .Adicionar(p => Validadores.ValidarDataObrigatoria(p.DataFinal), "Informe a Data Final.")
            .Adicionar(p => Validadores.ValidarPeriodo(p.DataInicial, p.DataFinal), "Data de Período inválido.")

            .Executar();

        // On failure the pipeline's message is inserted into the text of error E000A through the
        // %mensagem placeholder, and false is returned to the caller.
        if (!validacao.DadosValidos)
        {
            erroSistema = new() 
            {
                CodigoErro = "E000A", 
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> 
                {
                    { "%mensagem",validacao.Mensagem }
                })
            };
        }

        return validacao.DadosValidos;
    }

    protected override void _InicializaFiltros()
    {
        var filtrosDataset = (FiltrosComprasPendentesAnalitico)Filtros;

        Filiais = new FiltroIn<string[]>(filtrosDataset.Filiais, dbContext);
        Vendedores = new FiltroIn<string[]>(filtrosDataset.Vendedores, dbContext);
        Fornecedores = new FiltroIn<int[]>(filtrosDataset.Fornecedores, dbContext);
        Compradores = new FiltroIn<string[]>(filtrosDataset.Compradores, dbContext);
        DataInicial = new FiltroMaiorOuIgual<DateTime?>(filtrosDataset.DataInicial);
        DataFinal = new FiltroMenorOuIgual<DateTime?>(filtrosDataset.DataFinal);
        ImprimeCustoUltimaCompra = new FiltroIgual<string>(filtrosDataset.ImprimeCustoUltimaCompra);
        AbaterReservasDeDeposito = new FiltroIgual<string>(filtrosDataset.AbaterReservasDeDeposito);
        ConsiderarPedidosDeTransferencia = new FiltroIgual<string>(filtrosDataset.ConsiderarPedidosDeTransferencia);
        OrdemRelatorio = new FiltroIgual<string>(filtrosDataset.OrdemRelatorio);
        ImprimirDescricaoLonga = new FiltroIgual<string>(filtrosDataset.ImprimirDescricaoLonga);
    }

    protected override void _InicializaParametros()
    {
        // A list flag reads "Sim" only when the filter is filled and its array has at least one
        // element, so an empty array counts as "Não".
        ParametroFilial = Filiais.FiltroPreenchido() && Filiais.Valor.Any() ? "Sim" : "Não";
        ParametroVendedores = Vendedores.FiltroPreenchido() && Vendedores.Valor.Any() ? "Sim" : "Não";
        ParametroFornecedores = Fornecedores.FiltroPreenchido() && Fornecedores.Valor.Any() ? "Sim" : "Não";
        ParametroCompradores = Compradores.FiltroPreenchido() && Compradores.Valor.Any() ? "Sim" : "Não";

        // Missing bounds are shown as a __/__/____ placeholder so the header always reads as a
        // from/to pair.
        if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
        {
            ParametroPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicial))
        {
            ParametroPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinal))
        {
            ParametroPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParametroPeriodo = "__/__/____ até __/__/____";
        }

        // Only the exact value "S" turns these flags on; any other value or an unfilled filter
        // gives "Não". The order text chosen for "1" matches the ORDER BY picked in
        // ClausulaOrdenacao.
        ParametroImprimeCustoUltimaCompra = ImprimeCustoUltimaCompra.FiltroPreenchido() && ImprimeCustoUltimaCompra.Valor == "S" ? "Sim" : "Não";
        ParametroAbaterReservasDeDeposito = AbaterReservasDeDeposito.FiltroPreenchido() && AbaterReservasDeDeposito.Valor == "S" ? "Sim" : "Não";
        ParametroConsiderarPedidosDeTransferencia = ConsiderarPedidosDeTransferencia.FiltroPreenchido() && ConsiderarPedidosDeTransferencia.Valor == "S" ? "Sim" : "Não";
        ParametroOrdemRelatorio = OrdemRelatorio.FiltroPreenchido() && OrdemRelatorio.Valor == "1" ? "Fornecedor, Produto, Data venda e Data Previsão de entrega" : "Data de venda, Número do Pedido, Fornecedor e Produto";
        ParametroImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
        
        // Names are looked up only when the matching flag is "Sim", so unused filters cause no
        // database lookup.
        ParametroListaFiliais = ParametroFilial == "Não" ? "Não" : MontarListaFiltro.NomesFiliais(dbContext, Filiais);
        ParametroListaFornecedores = ParametroFornecedores == "Não" ? "Não" : MontarListaFiltro.NomesFornecedores(dbContext, Fornecedores);
        ParametroListaVendedores = ParametroVendedores == "Não" ? "Não" : MontarListaFiltro.NomesVendedores(dbContext, Vendedores);
        ParametroListaCompradores = ParametroCompradores == "Não" ? "Não" : MontarListaFiltro.NomesCompradores(dbContext, Compradores);
    }

    /// <summary>
    /// One row of the query. The public members are report columns; the internal ones hold query
    /// values that are not shown, such as the stock, supplier and deposit quantities read by
    /// VerificarNecessidade.
    /// </summary>
    public sealed class ObjetoFinalComprasPendente
    {
        public string NomeFornecedor { get; set; }
        public string CodigoProduto { get; set; }
        public string DescricaoProduto { get; set; }
        /// <summary>
        /// QuantidadeCompra starts as the undelivered quantity from the query and is overwritten
        /// with the amount still to buy; QuantidadeComprar receives the final value.
        /// </summary>
        public decimal QuantidadeCompra { get; set; }
        public decimal QuantidadeComprar { get; set; }
        public int NumeroPedido { get; set; }
        public string NomeVendedor { get; set; }
        public decimal PrecoVenda { get; set; }
        public DateTime DataVenda { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public decimal PrecoCompra { get; set; }
        public string BloqueiaDesdobramento { get; set; }
        internal decimal ComprarTotal { get; set; }
        internal int CodigoFornecedor { get; set; }
        internal string FilialRetirada { get; set; }
        internal string CodigoFilial { get; set; }
        internal decimal QuantidadeFornecedor { get; set; }
        internal decimal Estoque { get; set; }
        internal decimal QuantDeposito { get; set; }
        internal string CodPro { get; set; }
        internal string CodInterno { get; set; }
    }

    public override ResultadoOperacao<ComprasPendentesDataSet> _Carregar()
    {
        // All three SQL builders read the filter objects, so _InicializaFiltros must have run
        // before this.
        var comando = $"{ConsultaBase()} {ClausulaWhere()} {ClausulaOrdenacao()}";
        // Numeric columns that come back null default to zero, text columns are trimmed and
        // default to empty, and a DTPREVENT that is null or blank stays null instead of being
        // converted. BLOQUEIADESDOBRAMENTO of 0 or null maps to "Sim", any other value to "Não".
        var result = ExecutarSQL.DictAsObject(comando, dbContext)
            .Select(row => new ObjetoFinalComprasPendente
            {
                ComprarTotal = Convert.ToDecimal(row["COMPRARTOTAL"] ?? decimal.Zero),
                CodigoFornecedor = Convert.ToInt32(row["CODFOR"] ?? 0),
                DataVenda = Convert.ToDateTime(row["DTVEN"]),
                NomeFornecedor = row["NOMEFOR"]?.ToString().Trim() ?? string.Empty,
                DescricaoProduto = row["DESCR"]?.ToString()?.Trim() ?? string.Empty,
                CodPro = row["CODPRO"]?.ToString()?.Trim() ?? string.Empty,
                CodInterno = row["CODINTERNO"]?.ToString()?.Trim() ?? string.Empty,
                PrecoCompra = Convert.ToDecimal(row["PRECOCOMP"] ?? decimal.Zero),
                FilialRetirada = row["FILIALRETIRADA"]?.ToString()?.Trim() ?? string.Empty,
                QuantidadeCompra = Convert.ToDecimal(row["QUANT"] ?? decimal.Zero),
                NumeroPedido = Convert.ToInt32(row["NUMPED"] ?? 0),
                NomeVendedor = row["NOMEVEN"]?.ToString()?.Trim() ?? string.Empty,
                DataPrevisaoEntrega = row["DTPREVENT"] == null || string.IsNullOrWhiteSpace(row["DTPREVENT"].ToString()) ? null : Convert.ToDateTime(row["DTPREVENT"]),
                BloqueiaDesdobramento = (Convert.ToInt32(row["BLOQUEIADESDOBRAMENTO"] ?? 0) == 0) ? "Sim" : "Não",
                PrecoVenda = Convert.ToDecimal(row["PRECOVEN"] ?? decimal.Zero),
                CodigoFilial = row["FILIAL"]?.ToString()?.Trim() ?? string.Empty,
                QuantidadeFornecedor = Convert.ToDecimal(row["QUANTFORNECEDOR"] ?? decimal.Zero),
                Estoque = Convert.ToDecimal(row["ESTOQUE"] ?? decimal.Zero),
                QuantDeposito = Convert.ToDecimal(row["QTDEP"] ?? decimal.Zero)
            }).ToList();

        // Rows are recalculated and filtered before the hook sees them, so subclasses only receive
        // items with a positive quantity left to buy.
        result = VerificarNecessidade(result, dbContext);
        
        CarregarDadosDeRetornoDoDataSet(result);
        
        return ResultadoOperacao<ComprasPendentesDataSet>.Sucesso(this);
    }

    private List<ObjetoFinalComprasPendente> VerificarNecessidade(List<ObjetoFinalComprasPendente> resultado, EnterpriseDBContext dbContext)
    {
        // When the stock movement key parameter is "R", products are shown by CodInterno instead
        // of CodPro; an absent parameter gives an empty string and therefore CodPro.
        var utilizaChaveInternaNoEstoque = ObterParametroChaveDeMovimentacaoDoEstoque(dbContext) == "R";
        var result = new List<ObjetoFinalComprasPendente>();

        var consideraReservaPorDeposito = AbaterReservasDeDeposito.FiltroPreenchido() && AbaterReservasDeDeposito.Valor == "S";

        foreach (var item in resultado)
        {
            // Deposit reservations are subtracted only when the user chose to deduct them.
            var qtdeReserva = consideraReservaPorDeposito ? item.QuantDeposito : decimal.Zero;
            var qtdeEstoqueFornecedor = item.QuantidadeFornecedor + item.Estoque;

            // Shortfall = pending minus (stock plus supplier quantity minus reservation), floored
            // at zero. E.g. supplier 3 plus stock 2 is 5, reservation 1, pending 10: 5 - 1 - 10 =
            // -6, so 6 must be bought; with pending 3 the result 1 is not negative and the
            // quantity becomes 0.
            if (item.ComprarTotal == decimal.Zero && qtdeEstoqueFornecedor > decimal.Zero)
            {
                item.QuantidadeCompra = qtdeEstoqueFornecedor - qtdeReserva - item.QuantidadeCompra < decimal.Zero ?
                (qtdeEstoqueFornecedor - qtdeReserva - item.QuantidadeCompra) * -1 :
                decimal.Zero;
            }

            // With ComprarTotal 1 the same rule applies only when the pending quantity fits within
            // stock plus supplier quantity; 10 pending against 5 available keeps 10. Rows whose
            // combined quantity is not above zero, or with any other ComprarTotal, keep the
            // pending quantity unchanged.
            if (item.ComprarTotal == 1M && qtdeEstoqueFornecedor > decimal.Zero && item.QuantidadeCompra <= qtdeEstoqueFornecedor)
            {
                item.QuantidadeCompra = qtdeEstoqueFornecedor - qtdeReserva - item.QuantidadeCompra < decimal.Zero ?
                (qtdeEstoqueFornecedor - qtdeReserva - item.QuantidadeCompra) * -1 :
                decimal.Zero;
            }

            // Only rows with a positive quantity are kept, and the product code column is chosen
            // just for those rows.
            if (item.QuantidadeCompra > decimal.Zero)
            {
                item.CodigoProduto = utilizaChaveInternaNoEstoque ? item.CodInterno : item.CodPro;
                item.QuantidadeComprar = item.QuantidadeCompra;
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Long descriptions come from COMPLEMENTOPRODUTO, which is LEFT JOINed, so a product without a
    /// complement row returns a null DESCR.
    /// </summary>
    private string VerificarCampoDescricaoProduto()
    {
        if (ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S")
        {
            return "CPP.DESCRICAOLONGA";
        }

        return "PRO.DESCR";
    }

    /// <summary>
    /// Every stock and supplier subquery uses FILIALRETIRADA when it is non-empty, else the order
    /// item's FILIAL, the same branch returned in the FILIAL column.
    /// </summary>
    private string ConsultaBase()
    {
        string campoQuantidadeReservas;
        if (AbaterReservasDeDeposito.FiltroPreenchido() && AbaterReservasDeDeposito.Valor == "S")
        {
            // Sums the quantities in ITEMDEPEST for that same resolved branch and product;
            // otherwise QTDEP is the literal 0.
            campoQuantidadeReservas = @"(SELECT SUM(IDES.QUANT) 
                            FROM ITEMDEPEST IDES
	                        WHERE IDES.FILIAL = (CASE WHEN ITC.FilialRetirada <> '' THEN ITC.FilialRetirada ELSE ITC.Filial END) 
	                        AND IDES.CODPRO = PRO.CodPro)";
        }
        else
        {
            campoQuantidadeReservas = "0";
        }
        
        // QUANT is ordered minus delivered, and QUANTFORNECEDOR sums QUANT - QUANTREC from
        // ITEMFORCAD. The inner JOIN to ITEMFILEST drops items with no stock row for the resolved
        // branch, while the LEFT JOINs keep items that lack complement rows.
        var consultaBase =
        $@"SELECT PED.NUMPED,
                        VEN.DTVEN,
                        PRO.CODPRO,
                        PRO.CODINTERNO,
                        ICC.COMPRARTOTAL,
                        PRO.CODFOR,
                        FRN.NOME NOMEFOR,                        
						{VerificarCampoDescricaoProduto()} DESCR,
                        PRO.PRECOCOMP,
                        ITC.FILIALRETIRADA,
                        ITC.QUANT - ITC.QUANTENT QUANT,
                        VD.NOME NOMEVEN,
                        ITC.DTPREVENT,
                        IFE.QUANT ESTOQUE,
                        PCC.BLOQUEIADESDOBRAMENTO,
                        PRO.PRECOVEN,
                        (CASE WHEN ITC.FILIALRETIRADA <> '' THEN ITC.FILIALRETIRADA ELSE ITC.FILIAL END) FILIAL,
                        (SELECT SUM(I.QUANT-I.QUANTREC)
                         FROM ITEMFORCAD I
                         WHERE I.FILIAL = (CASE WHEN ITC.FILIALRETIRADA <> '' THEN ITC.FILIALRETIRADA ELSE ITC.FILIAL END)
                         AND I.CODPRO = PRO.CODPRO) QUANTFORNECEDOR,
                        {campoQuantidadeReservas} QTDEP 
              FROM VENDASSCAD VEN
                JOIN PEDICLICAD PED ON VEN.NUMPED = PED.NUMPED
                LEFT JOIN PEDICLICOMPLEMENTO PCC ON PCC.NUMPED = PED.NUMPED
                JOIN ITEMCLICAD ITC ON PED.NUMPED = ITC.NUMPED
                JOIN PRODUTOCAD PRO ON ITC.CODPRO = PRO.CODPRO
                LEFT JOIN COMPLEMENTOPRODUTO CPP ON CPP.CODPRO = PRO.CODPRO
                LEFT JOIN ITEMCLICOMPLEMENTO ICC ON ITC.NUMPED = ICC.NUMPED AND  ITC.ITEM = ICC.RITEM
                JOIN ITEM FRN ON PRO.CODFOR = FRN.OID
                JOIN VENDEDOCAD VD ON PED.CODVEND = VD.CODVEND
                JOIN ITEMFILEST IFE ON IFE.FILIAL = (CASE WHEN ITC.FILIALRETIRADA <> '' THEN ITC.FILIALRETIRADA ELSE ITC.FILIAL END) 
                                    AND IFE.CODPRO = ITC.CODPRO ";

        return consultaBase;
    }

    private string ClausulaWhere()
    {
        // Keeps items of orders with SITVEN '2' and item SITFAT 0 that are either marked RESERVA
        // 'S', or marked 'N' with ENTREGAPOSTERIOR = 1; that second case needs the LEFT-joined
        // ITEMCLICOMPLEMENTO row to exist.
        var clausulaWhere = " WHERE ((PED.SITVEN = '2' AND ITC.RESERVA = 'N'\r\n                                                    AND ITC.SITFAT = 0\r\n                                                    AND ICC.ENTREGAPOSTERIOR = 1) OR\r\n                                  (PED.SITVEN = '2' AND ITC.RESERVA = 'S'\r\n                                                    AND ITC.SITFAT = 0 )) ";

        // Orders whose TPO starts with '9' are excluded only for the explicit value "N"; an
        // unfilled filter keeps them.
        if (ConsiderarPedidosDeTransferencia.FiltroPreenchido() && ConsiderarPedidosDeTransferencia.Valor == "N")
        {
            clausulaWhere += " AND PED.TPO NOT LIKE '9%' ";
        }

        // Each list filter renders its own SQL condition through ToSqlWhere on the column given;
        // branch filtering uses the order item's FILIAL column.
        if (Filiais.FiltroPreenchido())
        {
            clausulaWhere += $" AND {Filiais.ToSqlWhere("ITC.FILIAL")}";
        }

        if (Vendedores.FiltroPreenchido())
        {
            clausulaWhere += $" AND {Vendedores.ToSqlWhere("PED.CODVEND")}";
        }

        if (Fornecedores.FiltroPreenchido())
        {
            clausulaWhere += $" AND {Fornecedores.ToSqlWhere("PRO.CODFOR")}";
        }

        if (Compradores.FiltroPreenchido())
        {
            clausulaWhere += $" AND {Compradores.ToSqlWhere("PRO.COMPRADOR")}";
        }

        // Both date bounds are applied to the sale date VEN.DTVEN.
        if (DataInicial?.FiltroPreenchido() ?? false)
        {
            clausulaWhere += $" AND {DataInicial.ToSqlWhere("VEN.DTVEN")} ";
        }

        if (DataFinal?.FiltroPreenchido() ?? false)
        {
            clausulaWhere += $" AND {DataFinal.ToSqlWhere("VEN.DTVEN")} ";
        }
        
        // Always appended last: drops items with ENCOMENDAEXPRESSA = 1 that have a row in
        // RELACIONAPEDIDOCOMPRAORCAMENTO whose ITEMVENDA equals the item number.
        clausulaWhere += Environment.NewLine + 
                         " AND NOT (ICC.ENCOMENDAEXPRESSA = 1 AND EXISTS(SELECT 1 FROM RELACIONAPEDIDOCOMPRAORCAMENTO RPC WHERE RPC.ITEMVENDA = ITC.ITEM))";

        return clausulaWhere;
    }

    private string ClausulaOrdenacao()
    {
        // The value "1" sorts by supplier and description first; any other value, including none,
        // sorts by sale date and order number.
        if (OrdemRelatorio.Valor == "1")
        {
            return Environment.NewLine + "ORDER BY NOMEFOR, DESCR, VEN.DTVEN, PED.DTPREVENT ";
        }

        return Environment.NewLine + "ORDER BY VEN.DTVEN, PED.NUMPED, NOMEFOR, DESCR ";
    }

    /// <summary>
    /// Reads the company-level parameter for the current OidEmpresa; a missing parameter or result
    /// yields an empty string.
    /// </summary>
    private string ObterParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext)
    {
        var input = new ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
            OidItem = ParametrosImutaveis.OidEmpresa
        };

        var parametro = new ObterParametros().Executar(input, dbContext, true);

        return parametro?.Resultado?.Valor ?? string.Empty;
    }
}
