/*
 * Base for the sales order reports. It turns FiltrosPedidosDeVenda into typed filters, validates
 * the required dates and builds header texts for the active filters. It also supplies shared SQL:
 * a WHERE clause built from the filters, an order query and per-order item and forecast queries.
 * Row-reading helpers map missing or null columns to defaults. Subclasses implement
 * ProcessarDadosRelatorio, which _Carregar calls. The filters must be initialized before the WHERE
 * clause or the header texts can reflect them.
 */
using System.Data;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Venda.PedidosDeVenda;

public abstract class PedidosDeVendaDataSet : Dataset<PedidosDeVendaDataSet>
{
    protected abstract ResultadoOperacao<PedidosDeVendaDataSet> ProcessarDadosRelatorio();

    /// <param name="dbContext"></param>
    /// <param name="filtros">
    /// Campos da classe FiltrosPedidosDeVenda:
    /// <list type="bullet">
    /// <item>string[]?:Filiais - Filiais dos Pedidos de Venda</item>
    /// <item>int[]?:Clientes - Códigos dos Clientes</item>
    /// <item>string[]?:Vendedores - Códigos dos Vendedores</item>
    /// <item>DateTime?:DataInicialPedido - Data inicial do Pedido</item>
    /// <item>DateTime?:DataFinalPedido - Data final do Pedido</item>
    /// <item>string[]?:SituacoesPedido - Situações do Pedido de Venda</item>
    /// <item>string?:ImprimirDescricaoLonga - Id que vai definir se vai usar a descição longa</item>
    /// </list>
    /// </param>
    public PedidosDeVendaDataSet(
        EnterpriseDBContext dbContext,
        object filtros,
        ParametrosImutaveis parametrosImutaveis
    )
        : base(dbContext, filtros, parametrosImutaveis)
    {
        // Every subclass gets the same fixed access code.
        CodigoMenuAcesso = "15";
    }

    /// <summary>
    /// Typed filter wrappers, left null until _InicializaFiltros builds them. The list filters
    /// receive dbContext; the date and equality filters do not.
    /// </summary>
    public FiltroIn<string[]?> Filiais { get; set; } = null!;

    public FiltroIn<int[]?> Clientes { get; set; } = null!;

    public FiltroIn<string[]?> Vendedores { get; set; } = null!;
    public FiltroMaiorOuIgual<DateTime?> DataInicialPedido { get; set; } = null!;
    public FiltroMenorOuIgual<DateTime?> DataFinalPedido { get; set; } = null!;

    public FiltroIn<string[]?> SituacoesPedido { get; set; } = null!;

    public FiltroIgual<string?> ImprimirDescricaoLonga { get; set; } = null!;

    /// <summary>
    /// Header display values filled by _InicializaParametros. They hold "Sim" or "Não", a period
    /// text, situation descriptions or name lists.
    /// </summary>
    [Parametro]
    public string ParamFiliais { get; set; } = null!;

    [Parametro]
    public string ParamClientes { get; set; } = null!;

    [Parametro]
    public string ParamVendedores { get; set; } = null!;

    [Parametro]
    public string ParametroPeriodo { get; set; } = null!;

    [Parametro]
    public string ParamSituacoesPedido { get; set; } = null!;

    [Parametro]
    public string ParamDescricaoLonga { get; set; } = null!;

    [Parametro]
    public string ParamListaFiliais { get; set; } = null!;

    [Parametro]
    public string ParamListaClientes { get; set; } = null!;

    [Parametro]
    public string ParamListaVendedores { get; set; } = null!;

    /// <summary>
    /// Returns true when the filters pass. Otherwise it returns false and sets erroSistema to error
    /// E000A, carrying the pipeline's message.
    /// </summary>
    protected override bool _ExecutarValidacoes(out ErroSistema? erroSistema)
    {
        erroSistema = null;

        // A null Filtros casts to null, which the first rule checks. An object of any other type
        // makes this cast throw InvalidCastException.
        var filtros = (FiltrosPedidosDeVenda)Filtros;
        // Both dates are required, then checked together as a period.
        var resultadoValidacao = new PipelineValidacoes<FiltrosPedidosDeVenda>(filtros)
            .Adicionar(
                p => p is not null,
                mensagem: "Filtros de entrada inválidos."
            )
            .Adicionar(
                p => Validadores.ValidarDataObrigatoria(p.DataInicialPedido),
                mensagem: "Informe a Data Inicial."
            )

            .Adicionar(
                p => Validadores.ValidarDataObrigatoria(p.DataFinalPedido),
                mensagem: "Informe a Data Final."
            )

            .Adicionar(
                p => Validadores.ValidarPeriodo(
                    p.DataInicialPedido,
                    p.DataFinalPedido,
                    obrigatorio: false
                ),
                mensagem: "Data de Período inválido."
            )
            .Executar();
        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline message replaces the %mensagem placeholder in the text of error E000A.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new UseCases.Erros.ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem!,
                    }
                ),
            };
        }
        return resultadoValidacao.DadosValidos;
    }

    protected override void _InicializaFiltros()
    {
        // Each wrapper copies the matching raw field. A null field yields a wrapper that
        // FiltroPreenchido can report as empty.
        var filtros = (FiltrosPedidosDeVenda)Filtros;
        Filiais = new(filtros.Filiais, dbContext);
        Clientes = new(filtros.Clientes, dbContext);
        Vendedores = new(filtros.Vendedores, dbContext);
        DataInicialPedido = new(filtros.DataInicialPedido);
        DataFinalPedido = new(filtros.DataFinalPedido);
        SituacoesPedido = new(filtros.SituacoesPedido, dbContext);
        ImprimirDescricaoLonga = new(filtros.ImprimirDescricaoLonga);
    }

    protected override void _InicializaParametros()
    {
        // "Sim" only when the filter is filled and holds at least one element, so an empty array
        // reads as "Não".
        ParamFiliais = Filiais.FiltroPreenchido() && Filiais.Valor!.Any() ? "Sim" : "Não";
        ParamClientes = Clientes.FiltroPreenchido() && Clientes.Valor!.Any() ? "Sim" : "Não";
        ParamVendedores = Vendedores.FiltroPreenchido() && Vendedores.Valor!.Any() ? "Sim" : "Não";

        // Any missing bound is shown as "__/__/____". For example, only a start date gives
        // "dd/MM/yyyy até __/__/____".
        if (FiltroDefinido(DataInicialPedido) && FiltroDefinido(DataFinalPedido))
        {
            ParametroPeriodo =
                $"{DataInicialPedido.Valor:dd/MM/yyyy} até {DataFinalPedido.Valor:dd/MM/yyyy}";
        }
        else if (FiltroDefinido(DataInicialPedido))
        {
            ParametroPeriodo = $"{DataInicialPedido.Valor:dd/MM/yyyy} até __/__/____";
        }
        else if (FiltroDefinido(DataFinalPedido))
        {
            ParametroPeriodo = $"__/__/____ até {DataFinalPedido.Valor:dd/MM/yyyy}";
        }
        else
        {
            ParametroPeriodo = "__/__/____ até __/__/____";
        }

        // Maps situation codes to their descriptions for the header.
        var mapaSituacoes = new Dictionary<string, string>
        {
            { "0", "Aguardando liberação" },
            { "1", "Aguardando faturamento" },
            { "2", "Faturado" },
            { "3", "Cancelado" },
            { "4", "Não Aprovado" },
            { "5", "Pendente" },
            { "A", "Apenas em Orçamento" },
            { "X", "Aguardando faturamento/conferido" },
            { "P", "Parcialmente faturado" },
        };

        if (SituacoesPedido.FiltroPreenchido() && SituacoesPedido.Valor!.Any())
        {
            // Unknown codes are dropped. For example, ["1","P","Z"] yields "Aguardando
            // faturamento, Parcialmente faturado". A list of only unknown codes yields "" rather
            // than "Não".
            var situacoesDescritas = SituacoesPedido.Valor!.Where(codigo =>
                    mapaSituacoes.ContainsKey(codigo)
                )
                .Select(codigo => mapaSituacoes[codigo]);

            ParamSituacoesPedido = string.Join(", ", situacoesDescritas);
        }
        else
        {
            ParamSituacoesPedido = "Não";
        }

        // "Sim" only for the exact value "S".
        ParamDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido()
            ? ImprimirDescricaoLonga.Valor == "S"
                ? "Sim"
                : "Não"
            : "Não";
        // Names are looked up only when the matching flag is "Sim"; otherwise the text is "Não"
        // and no lookup runs.
        ParamListaFiliais =
            ParamFiliais == "Não"
                ? "Não"
                : MontarListaFiltro.NomesFiliais(dbContext, Filiais, false);

        ParamListaClientes =
            ParamClientes == "Não"
                ? "Não"
                : MontarListaFiltro.NomesClientes(dbContext, Clientes);

        ParamListaVendedores =
            ParamVendedores == "Não"
                ? "Não"
                : MontarListaFiltro.NomesVendedores(dbContext, Vendedores);
    }

    public override ResultadoOperacao<PedidosDeVendaDataSet> _Carregar()
    {
        return ProcessarDadosRelatorio();
    }

    /// <summary>
    /// Builds the WHERE clause shared by the report queries. Situation conditions use the unaliased
    /// column SITVEN.
    /// </summary>
    public string CondicoesDaConsulta()
    {
        // Always present, so the WHERE clause is never empty. It keeps only orders whose NUMPEDFIL
        // is empty or null.
        var condicoes = new List<string>
        {
            "(PD.NUMPEDFIL='' OR PD.NUMPEDFIL IS NULL)",
        };
        // The null-conditional checks let this run before the filters are built; an absent filter
        // adds no condition.
        if (Filiais?.FiltroPreenchido() ?? false)
        {
            condicoes.Add(Filiais.ToSqlWhere("PD.FILIAL"));
        }
        if (Clientes?.FiltroPreenchido() ?? false)
        {
            condicoes.Add(Clientes.ToSqlWhere("PD.CODCLIE"));
        }
        if (Vendedores?.FiltroPreenchido() ?? false)
        {
            condicoes.Add(Vendedores.ToSqlWhere("PD.CODVEND"));
        }

        // Both bounds apply to PD.DTPEDIDO, giving a range bounded on both ends when both dates
        // are set.
        if (DataInicialPedido?.FiltroPreenchido() ?? false)
        {
            condicoes.Add(DataInicialPedido.ToSqlWhere("PD.DTPEDIDO"));
        }

        if (DataFinalPedido?.FiltroPreenchido() ?? false)
        {
            condicoes.Add(DataFinalPedido.ToSqlWhere("PD.DTPEDIDO"));
        }

        if (SituacoesPedido?.FiltroPreenchido() ?? false)
        {
            // Selecting "P" without "2" also admits rows with SITVEN '2' and SITUACAO 'P'. For
            // example, ["1","P"] gives "(<IN on 1,P> OR (SITVEN = '2' AND SITUACAO = 'P'))". When
            // "2" is also selected, the plain IN already matches every SITVEN '2' row, so the
            // extra term is left out.
            if (SituacoesPedido?.Valor?.Contains("P") == true)
            {
                if (SituacoesPedido?.Valor?.Contains("2") != true)
                {
                    condicoes.Add(
                        $"({SituacoesPedido.ToSqlWhere("SITVEN")} OR (SITVEN = '2' AND SITUACAO = 'P'))"
                    );
                }
                else
                {
                    condicoes.Add(SituacoesPedido.ToSqlWhere("SITVEN"));
                }
            }
            else
            {
                condicoes.Add(SituacoesPedido.ToSqlWhere("SITVEN"));
            }
        }

        // Conditions are joined with AND, each on its own line after one leading " WHERE ".
        return " WHERE " + string.Join(Environment.NewLine + " AND ", condicoes);
    }

    /// <summary>
    /// Order header query with no WHERE or ORDER BY; callers append both.
    /// </summary>
    protected static string ObterConsultaBase()
    {
        // DISTINCT folds the repeated rows the invoice joins produce when all selected values
        // match. For client codes up to 7 the name comes from the invoice complement or the
        // order's RAZAOCLI; otherwise from the client's NOME, then RAZSOC, each trimmed, with a
        // fixed fallback text.
        return
            @"
            SELECT DISTINCT
                PD.NUMPED, PD.FILIAL, PD.DTPEDIDO, 
                PD.CODCLIE, PD.VALPED, PD.TPO, 
                PD.DTPREVENT, PD.CODVEND, PD.OBS, 
                C.RAZSOC, VE.NOME AS NOME_VENDEDOR,
                TPO.NOME AS NOME_TPO,
                CASE 
                    WHEN PD.CODCLIE <= 7 THEN
                        CASE 
                            WHEN COMPLNFFAT.RAZSOC IS NOT NULL AND LTRIM(RTRIM(COMPLNFFAT.RAZSOC)) <> '' 
                            THEN LTRIM(RTRIM(COMPLNFFAT.RAZSOC))
                            WHEN PD.RAZAOCLI IS NOT NULL AND LTRIM(RTRIM(PD.RAZAOCLI)) <> '' 
                            THEN LTRIM(RTRIM(PD.RAZAOCLI))
                            ELSE 'Cliente Indeterminado'
                        END
                    ELSE 
                        CASE 
                            WHEN C.NOME IS NOT NULL AND LTRIM(RTRIM(C.NOME)) <> '' 
                            THEN LTRIM(RTRIM(C.NOME))
                            WHEN C.RAZSOC IS NOT NULL AND LTRIM(RTRIM(C.RAZSOC)) <> '' 
                            THEN LTRIM(RTRIM(C.RAZSOC))
                            ELSE 'Nome/Razão Social não informado'
                        END
                END AS NOME_CLIENTE
            FROM PEDICLICAD PD
            LEFT JOIN CLIENTECAD C ON C.OID = PD.CODCLIE
            LEFT JOIN VENDEDOCAD VE ON VE.CODVEND = PD.CODVEND 
            LEFT JOIN NFSAIDACAD NF ON NF.NUMPED = PD.NUMPED
            LEFT JOIN COMPLNFFAT ON COMPLNFFAT.NUMORD = NF.NUMORD
            LEFT JOIN TPO_R TPO ON TPO.HIERARQUIANUMERO  = PD.TPO";
    }

    /// <summary>
    /// Items of one order. The INNER JOIN to COMPLEMENTOPRODUTO excludes items whose product has no
    /// complement row.
    /// </summary>
    public static string ObterConsultaProduto()
    {
        // The quantity to deliver is QUANT minus QUANTENT. VALOR_TOTAL is price times quantity
        // plus IPI minus discount: 2 × 10 + 3 − 1 = 22.
        return
            @"SELECT P.CODPRO, P.CODINTERNO, P.DESCR, 
                CP.DESCRICAOLONGA, I.QUANT, I.QUANTENT, I.UNID,
                (I.QUANT - I.QUANTENT) AS QUANTIDADE_ENTREGAR,
                I.PRECO, (I.PRECO * I.QUANT) + I.VALORIPI - VALDESC AS VALOR_TOTAL
                FROM ITEMCLICAD I
                INNER JOIN PRODUTOCAD P ON P.CODPRO = I.CODPRO
                INNER JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = P.CODPRO
                WHERE I.FILIAL = @Filial
                AND I.NUMPED = @NumeroPedido
                ORDER BY I.ITEM, I.CODPRO, I.NUMORD";
    }

    /// <summary>
    /// Forecast rows of one order, sorted by date, then NUMPARC, then ITEM. The analytic report
    /// numbers installments in this order.
    /// </summary>
    public static string ObterPrevisoes()
    {
        return
            @"SELECT DTPREV, VALPREV 
                FROM PREVCLICAD 
                WHERE FILIAL = @Filial
                AND NUMPED = @NumeroPedido
                ORDER BY DTPREV, NUMPARC, ITEM";
    }

    /// <summary>
    /// A missing key or null value gives "". Any other value is converted with ToString and
    /// trimmed.
    /// </summary>
    protected string GetStringValue(Dictionary<string, object?> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return "";
        return row[key]?.ToString()?.Trim() ?? "";
    }

    /// <summary>
    /// A missing key or null value gives 0. Other values go through Convert.ToDecimal, which throws
    /// if they cannot be converted.
    /// </summary>
    protected decimal GetDecimalValue(Dictionary<string, object?> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
        return Convert.ToDecimal(row[key]);
    }

    /// <summary>
    /// A missing key or null value gives 0. Otherwise Convert.ToInt32 applies, which throws on
    /// values it cannot convert or that fall outside the int range.
    /// </summary>
    protected int GetIntValue(Dictionary<string, object?> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return 0;
        return Convert.ToInt32(row[key]);
    }

    /// <summary>
    /// A missing key or null value gives null rather than a default date, so optional dates stay
    /// empty.
    /// </summary>
    protected DateTime? GetDateTimeValue(Dictionary<string, object?> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null)
            return null;
        return Convert.ToDateTime(row[key]);
    }
}
