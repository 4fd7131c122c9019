/*
 * Resolves the value of a named parameter for an item or a branch code, falling back from the
 * item's own value to an integrated branch's value and then to the default row stored under item
 * 1. Executar is the public entry: it replaces a null input, optionally goes through a per-context
 * cache, runs validation and the database lookup in _Executar, and then reshapes the result for
 * the suppressError and returnNullValue flags. Both caches are ConditionalWeakTables keyed by the
 * EnterpriseDBContext instance, so their entries live only as long as that context object is
 * reachable. The integrated-branch oid comes from its own query and cache before the main SQL is
 * built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Parametro
{
    public record ObterParametroItensInput
    {
        public string NomeInterno { get; set; }
        public int[] ItemOid { get; set; }
        public bool DesconsiderarValorPadrao { get; set; }
    }
    public record ObterParametroItensOutput
    {
        public string NomeInterno { get; set; }
        public List<ObterParametroItensOutputDetalhe> Itens { get; set; }
    }
    public record ObterParametroItensOutputDetalhe
    {
        public int ItemOid { get; set; }
        public string ValorParametro { get; set; }
    }

    public class ObterParametros
    {
        private Log log = new Log(nameof(ObterParametros));

        /// <summary>
        /// The inner dictionary is keyed by the input record, whose value equality makes two inputs
        /// with equal properties share one entry. Validation errors are cached along with
        /// successes, but an exception thrown by _Executar stores nothing, because GetOrAdd adds no
        /// entry when its factory throws; under concurrent calls the factory may run more than
        /// once.
        /// </summary>
        private static readonly ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroInput, ResultadoOperacao<ObterParametroOutput>>> _resultadoPorContexto = new ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroInput, ResultadoOperacao<ObterParametroOutput>>>();

        private static Func<(ObterParametroInput input, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ExecutarComCache = input =>
            _resultadoPorContexto.GetOrCreateValue(input.dbContext).GetOrAdd(input.input, _ => _Executar(input.input, input.dbContext));

        /// <summary>
        /// Results of 0 are cached too, so a given context keeps the first answer for a (OidItem,
        /// CodigoFilial) pair for as long as it lives.
        /// </summary>
        private static readonly ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<(int, string), int>> _oidFilialIntegradaPorContexto = new ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<(int, string), int>>();

        private static Func<(int OidItem, string CodigoFilial, EnterpriseDBContext dbContext), int> ObterOidFilialIntegradaEstoque = input =>
            _oidFilialIntegradaPorContexto.GetOrCreateValue(input.dbContext).GetOrAdd((input.OidItem, input.CodigoFilial), _ => _ConsultarOidFilialIntegradaEstoque(input));

        /// <summary>
        /// Reads SVALOR from the first matching row and parses it as an oid; no rows, or a value
        /// that does not parse, yields 0.
        /// </summary>
        private static Func<(int OidItem, string CodigoFilial, EnterpriseDBContext dbContext), int> _ConsultarOidFilialIntegradaEstoque = input =>
        {
            List<ParametroSQL> lstParametrosSQL = new List<ParametroSQL>();

            string selectSQL = @"SELECT F.OID, ISNULL(A.SVALOR,'') AS SVALOR FROM FILIALCAD F (NOLOCK) JOIN ADITIVO A (NOLOCK) ON A.RITEM = F.OID AND A.RDEFINICAO = 31591
                        WHERE ";

            // A branch code takes precedence over the oid, so only one filter and one SQL
            // parameter are ever added.
            if (!String.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                selectSQL += "F.FILIAL = @FILIAL";
                lstParametrosSQL.Add(new ParametroSQL() { Nome = "@FILIAL", Valor = input.CodigoFilial });
            }
            else
            {
                selectSQL += "F.OID = @OID";
                lstParametrosSQL.Add(new ParametroSQL() { Nome = "@OID", Valor = input.OidItem });
            }

            List<Dictionary<string, string>> sqlRetorno = ExecutarSQL.Dict(selectSQL, input.dbContext, lstParametrosSQL);

            int oidFilialIntegrada = 0;

            if (sqlRetorno != null && sqlRetorno.Count() > 0)
            {
                // TryParse leaves 0 on failure, e.g. an SVALOR of '' (the ISNULL default) gives 0.
                int.TryParse(sqlRetorno[0]["SVALOR"], out oidFilialIntegrada);
            }

            return oidFilialIntegrada;
        };

        // suppressError: um erro (validação ou exceção) volta como sucesso sem resultado.
        // returnNullValue: parâmetro sem valor volta com Valor nulo (e não "").
        // ignorarFiltroStatus / utilizarRegraOidMaiorQue400: aceitos dos chamadores; esta consulta não tem filtro de status nem regra de Oid > 400 descrita no código.
        // _naoAplicarRegraSeguranca: aceito dos chamadores (liquidação de boleto pelo webhook, sem usuário); esta consulta não aplica regra de segurança.
        // considerarMasterLogin: aceito dos chamadores (NeoCredit); a consulta já lê o parâmetro do item informado.
        public ResultadoOperacao<ObterParametroOutput> Executar(ObterParametroInput filtros, EnterpriseDBContext dbContext, bool usarCache = true, bool suppressError = false, bool returnNullValue = false, bool ignorarFiltroStatus = false, bool utilizarRegraOidMaiorQue400 = false, bool _naoAplicarRegraSeguranca = false, bool considerarMasterLogin = false)
        {
            try
            {
                // A null input becomes an empty record, which then fails the NomeInterno rule in
                // validation instead of throwing here.
                filtros = filtros ?? new ObterParametroInput();

                ResultadoOperacao<ObterParametroOutput> resultado = usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);

                if (suppressError && resultado.Status == StatusOperacao.ERRO)
                    return new ResultadoOperacao<ObterParametroOutput> { Status = StatusOperacao.SUCESSO, Resultado = null };

                // The with expression builds a copy, so the cached output keeps its empty string
                // while this caller receives null.
                if (returnNullValue && resultado.Resultado != null && string.IsNullOrEmpty(resultado.Resultado.Valor))
                    return new ResultadoOperacao<ObterParametroOutput> { Status = resultado.Status, Resultado = resultado.Resultado with { Valor = null } };

                return resultado;
            }
            catch (Exception ex)
            {
                // Reached, for example, by the duplicate-parameter exception from _BuscarNoBanco;
                // the error is logged and, since GetOrAdd stored nothing, the next call queries
                // again.
                var resultado = ObterResultadoOperacaoParaExcecao<ObterParametroOutput>.Obter(ex);
                log.Error($"Erro ao obter parâmetro para nome interno {filtros.NomeInterno}: {resultado.Erro.Mensagem}");
                return suppressError ? new ResultadoOperacao<ObterParametroOutput> { Status = StatusOperacao.SUCESSO, Resultado = null } : resultado;
            }
        }

        protected static ResultadoOperacao<ObterParametroOutput> _Executar(ObterParametroInput input, EnterpriseDBContext dbContext)
        {
            var validacaoResultado = _ExecutarValidacoes(input, dbContext);

            ResultadoOperacao<ObterParametroOutput> result;

            if (validacaoResultado.DadosValidos)
            {
                result = new ResultadoOperacao<ObterParametroOutput>()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _BuscarNoBanco(input, dbContext)
                };
            }
            else
            {
                result = new ResultadoOperacao<ObterParametroOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro()
                                        .Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacaoResultado.Mensagem } })
                    }
                };
            }

            return result;
        }

        public static ResultadoValidacao<ObterParametroInput> _ExecutarValidacoes(ObterParametroInput input, EnterpriseDBContext dbContext)
        {
            // Because && binds tighter than ||, an input passes the second rule with OidItem > 0
            // and not 7, or with a branch code. Examples: OidItem 7 and no branch code fails the
            // second rule; OidItem 10 with branch code 'X' fails the third; OidItem 0 with branch
            // code 'X' passes.
            var resultado = new PipelineValidacoes<ObterParametroInput>(input)
                .Adicionar(_ => !String.IsNullOrEmpty(input.NomeInterno), "É obrigatório informar o nome interno do parâmetro.")
                .Adicionar(_ => input.OidItem > 0 && input.OidItem != 7 || !String.IsNullOrWhiteSpace(input.CodigoFilial), _ => $"Nenhum item para pesquisa foi informado. - Parâmetro [{input.NomeInterno}] - OidItem [{input.OidItem}] - CodigoFilial [{input.CodigoFilial}]")
                .Adicionar(_ => !String.IsNullOrWhiteSpace(input.CodigoFilial) ? (input.OidItem <= 0 || input.OidItem == 7) : true, _ => "Se informou o Código da Filial, o Oid do Item não deve ser informado.")
                .Executar();

            return resultado;
        }

        private static ObterParametroOutput _BuscarNoBanco(ObterParametroInput input, EnterpriseDBContext dbContext)
        {
            List<ParametroSQL> lstParametrosSQL = new List<ParametroSQL>();

            lstParametrosSQL.Add(new ParametroSQL() { Nome = "@NOMEINTERNO", Valor = input.NomeInterno });

            string oidItemParaBuscarSeparadoPorVirgula = "";

            // F.OID refers to the LEFT JOIN on FILIALCAD by branch code that is appended further
            // down, so the branch's own oid becomes the specific item.
            if (!String.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                oidItemParaBuscarSeparadoPorVirgula = "F.OID";
            }
            else
            {
                oidItemParaBuscarSeparadoPorVirgula = "@OIDITEM";

                lstParametrosSQL.Add(new ParametroSQL() { Nome = "@OIDITEM", Valor = input.OidItem });
            }

            // Item 1 holds the default row; adding it to the IN list lets the fallback below find
            // it.
            if (!input.DesconsiderarValorPadrao)
            {
                oidItemParaBuscarSeparadoPorVirgula += ", 1";
            }

            int oidFilialIntegrada = 0;

            // For this one parameter name no integrated-branch lookup is made, so only the
            // specific item and the default are searched.
            if (input.NomeInterno.ToUpper() != Utils.Parametros.NucleoComercial.Filial.FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO)
            {
                if (!String.IsNullOrWhiteSpace(input.CodigoFilial) || input.OidItem > 7)
                {
                    oidFilialIntegrada = ObterOidFilialIntegradaEstoque((input.OidItem, input.CodigoFilial, dbContext));

                    // Only an oid above 7 is added, so a lookup result of 0 never enters the IN
                    // list.
                    if (oidFilialIntegrada > 7)
                    {
                        oidItemParaBuscarSeparadoPorVirgula += ", @OIDFILIALINTEGRADA";

                        lstParametrosSQL.Add(new ParametroSQL() { Nome = "@OIDFILIALINTEGRADA", Valor = oidFilialIntegrada });
                    }
                }
            }

            string selectSQL = @"SELECT P.OID, P.NOME, P.RSUPER, U.NOMEINTERNO AS TIPOPARAMETRO, 
                A.RITEM, ISNULL(A.SVALOR,'') AS SVALOR, A.OID AS OIDADITIVO
                FROM CATEGORIA_R P (NOLOCK)
	                JOIN CATEGORIA U (NOLOCK) ON U.OID = P.RSUPER  
	                JOIN DADOADICIONAL D (NOLOCK) ON D.RTIPO = P.OID
                    JOIN ADITIVO A (NOLOCK) ON A.RDEFINICAO = D.OID";

            if (!String.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                selectSQL += @"
                    LEFT JOIN FILIALCAD F ON F.FILIAL = @FILIAL";

                lstParametrosSQL.Add(new ParametroSQL() { Nome = "@FILIAL", Valor = input.CodigoFilial });
            }

            // Example: OidItem 50, defaults allowed and integrated oid 120 give 'A.RITEM IN
            // (@OIDITEM, 1, @OIDFILIALINTEGRADA)'.
            selectSQL += $@"
	            WHERE P.NOMEINTERNO = @NOMEINTERNO
	            AND U.RSUPER = 2020 AND U.OID < 100000
                AND A.RITEM IN ({oidItemParaBuscarSeparadoPorVirgula})";

            List<ObterParametroOutput> resultado = ExecutarSQL.Dict(selectSQL, dbContext, lstParametrosSQL)
                .Select(row => new ObterParametroOutput
                {
                    NomeInterno = input.NomeInterno,
                    Nome = row["NOME"]?.ToString()?.Trim() ?? "",
                    OidTipoParametro = Convert.ToInt32(row["RSUPER"]),
                    TipoParametro = row["TIPOPARAMETRO"]?.ToString()?.Trim() ?? "",
                    OidItem = Convert.ToInt32(row["RITEM"]),
                    OidAditivo = Convert.ToInt32(row["OIDADITIVO"]),
                    Valor = row["SVALOR"]?.ToString()?.Trim() ?? "",
                }).ToList();

            // More than one row for the same RITEM makes the result ambiguous, so the exception
            // stops here and Executar turns it into an error result.
            var duplicates = resultado
                .GroupBy(c => c.OidItem)
                .Where(grp => grp.Count() > 1)
                .Select(grp => grp.Key);

            if (duplicates.Count() > 0)
            {
                throw new Exception($"Parâmetro [{input.NomeInterno}] duplicado para o item [{duplicates.First()}]. Entre em contato com a Contoso.");
            }
            
            // The specific row is any row that is neither the default nor the integrated branch.
            ObterParametroOutput result = resultado.Where(x => x.OidItem != 1 && x.OidItem != oidFilialIntegrada).FirstOrDefault();

            if (result == null || String.IsNullOrWhiteSpace(result.Valor))
            {
                if (oidFilialIntegrada > 7)
                {
                    result = resultado.Where(x => x.OidItem == oidFilialIntegrada).FirstOrDefault();
                }
            }

            // The default row replaces the current result even when its own value is blank; when
            // no item-1 row exists, result becomes null and the empty output below is returned,
            // even if a blank specific row was found.
            if (result == null || String.IsNullOrWhiteSpace(result.Valor)) // se o valor da filial integrada está vazio, usamos o padrão
            {
                if (!input.DesconsiderarValorPadrao)
                {
                     result = resultado.Where(x => x.OidItem == 1).FirstOrDefault();
                }
            }

            if (result == null) // nao encontrou item e nem padrão
            {
                // This fallback carries only NomeInterno and an empty Valor; OidItem, OidAditivo
                // and the other numbers stay 0.
                result = new ObterParametroOutput
                {
                    NomeInterno = input.NomeInterno,
                    Valor = ""
                };
            }

            return result;
        }
    }

    /// <summary>
    /// Used as the cache key, so its property values, not the instance, decide cache hits.
    /// </summary>
    public record ObterParametroInput
    {
        public string NomeInterno { get; set; }
        public int OidItem { get; set; }
        public string CodigoFilial { get; set; }
        public bool DesconsiderarValorPadrao { get; set; }
    }
}
