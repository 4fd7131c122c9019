/*
 * Reads one parameter's value for a list of item OIDs from ADITIVO, then fills blank values first
 * from an integrating item and then from a default row stored under item OID 1. Executar chooses
 * the memoized or direct path; _Executar validates and, if the input is valid, runs
 * _BuscarNoBanco, which walks the SQL rows once to assign values. Memoized results live in a
 * static table per EnterpriseDBContext instance, keyed by the input, so an equal input on the same
 * context reuses the first result. Exceptions become error results and are logged.
 */
using System;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Enterprise.Logging;
using static Enterprise.Utils.Parametros.NucleoComercial;
using Enterprise.UseCases.Filial;

namespace Enterprise.UseCases.Parametro
{
    public class ObterParametroItens
    {
        public ResultadoOperacao<ObterParametroItensOutput> Executar(ObterParametroItensInput filtros, EnterpriseDBContext dbContext, bool usarCache = true)
        {
            try
            {
                filtros = filtros ?? new ObterParametroItensInput();
                // The arguments are packed in a tuple because _ExecutarComCache is a Func that
                // takes one value.
                ResultadoOperacao<ObterParametroItensOutput> resultado = usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);
                return resultado;
            }
            catch (Exception e)
            {
                ResultadoOperacao<ObterParametroItensOutput> resultado = ObterResultadoOperacaoParaExcecao<ObterParametroItensOutput>.Obter(e);

                log.Error($"Erro ao obter parâmetros para nome interno {filtros.NomeInterno}: {resultado.Erro.Mensagem}");

                return resultado;
            }
        }

        private static ResultadoOperacao<ObterParametroItensOutput> _Executar(ObterParametroItensInput input, EnterpriseDBContext dbContext)
        {
            ResultadoValidacao<ObterParametroItensInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
            // Invalid input is reported as error E000A, with the validation message substituted
            // for %mensagem, instead of being thrown.
            if (resultadoValidacao.DadosValidos)
                return new ResultadoOperacao<ObterParametroItensOutput>() { Status = StatusOperacao.SUCESSO, Resultado = _BuscarNoBanco(input, dbContext) };
            else
                return new ResultadoOperacao<ObterParametroItensOutput>() { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }) } };
        }

        /// <summary>
        /// Requires a non-empty internal name, a non-null ItemOid and every OID greater than zero;
        /// an empty ItemOid passes.
        /// </summary>
        public static ResultadoValidacao<ObterParametroItensInput> _ExecutarValidacoes(ObterParametroItensInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ObterParametroItensInput>(input)
                .Adicionar(_ => input != null, "Input deve ser informado.")
                .Adicionar(_ => !string.IsNullOrEmpty(input.NomeInterno), "É obrigatório informar o nome interno do parâmetro.")                
                .Adicionar(_ => input.ItemOid != null, "Oids dos itens deve ser informado.")
                .Adicionar(_ => !input.ItemOid.Where(x => x <= 0).Any(), "Oids dos itens possui valor inválido.")
                .Executar();
        }

        private static ObterParametroItensOutput _BuscarNoBanco(ObterParametroItensInput input, EnterpriseDBContext dbContext)
        {
            // Without DesconsiderarValorPadrao the filter also matches RITEM = 1, the row whose
            // value becomes the default applied at the end.
            string filtroItens = input.DesconsiderarValorPadrao ? $"{SqlHelper.ToSqlWhereIn("A.RITEM", input.ItemOid)}" : $"({SqlHelper.ToSqlWhereIn("A.RITEM", input.ItemOid)} OR A.RITEM = 1)";
            // OIDFILIAL comes from a FILIALCAD row whose OID equals the item OID. Ordering by name
            // and then RITEM keeps all rows of one item adjacent, which the duplicate check below
            // relies on.
            string query = $@"SELECT A.RITEM, I.NOME AS NOMEITEM, ISNULL(A.SVALOR,'') AS SVALOR, F.OID AS OIDFILIAL
                        FROM ADITIVO A (NOLOCK)
                         JOIN ITEM_R I (NOLOCK) ON I.OID = A.RITEM
                         LEFT JOIN FILIALCAD F (NOLOCK) ON F.OID = A.RITEM
                        WHERE {filtroItens}
                        AND A.RDEFINICAO IN (SELECT D.OID
	                        FROM CATEGORIA_R P (NOLOCK)
	                         JOIN CATEGORIA U (NOLOCK) ON U.OID = P.RSUPER  
	                         JOIN DADOADICIONAL D (NOLOCK) ON D.RTIPO = P.OID
	                        WHERE P.NOMEINTERNO = '{SqlHelper.TratarString(input.NomeInterno, false)}'
	                        AND U.RSUPER = 2020 AND U.OID < 100000)
                        ORDER BY NOMEITEM, A.RITEM";
            var linhas = ExecutarSQL.Dict(query, dbContext);
            ObterParametroItensOutput output = new ObterParametroItensOutput { NomeInterno = input.NomeInterno, Itens = new() };

            // Every requested OID gets an entry with an empty value up front, so items with no row
            // still appear, in request order; a repeated OID yields repeated entries, all updated
            // together below.
            foreach (var item in input.ItemOid)
            {
                output.Itens.Add(new()
                {
                    ItemOid = item,
                    ValorParametro = ""
                });
            }
            var oidsFiliaisValidas = new List<int>();
            string valorPadrao = "";
            // Because rows of one item are adjacent, seeing the same RITEM twice in a row means
            // the item has two values, and the method throws.
            int ultimoOidItem = 0;
            foreach (var linha in linhas)
            {
                int oidItem = Convert.ToInt32(linha["RITEM"]);
                if (ultimoOidItem == oidItem)
                    throw new Exception($"Parâmetro [{input.NomeInterno}] duplicado para o item [{oidItem}]. Entre em contato com a GalraRo.");

                // Null and whitespace-only values become "", so they count as missing for both
                // fallbacks.
                string valor = linha["SVALOR"]?.ToString()?.Trim() ?? "";
                int oidFilial = Convert.ToInt32(linha["OIDFILIAL"]);

                // Only OIDs above 7 are collected for the integration lookup; the same threshold
                // is applied to the integrating OID further down.
                if (oidFilial > 7)
                    oidsFiliaisValidas.Add(oidFilial);


                // Example: input [10, 20], rows (1,'S') and (10,'N'): entry 10 gets 'N', entry 20
                // stays blank, and 'S' is held as the default for the last step.
                if (oidItem == 1)
                    valorPadrao = valor;
                else
                {
                    var filiais = output.Itens.Where(x => x.ItemOid == oidItem).ToList();
                    filiais.ForEach(x => x.ValorParametro = valor);
                }                    

                ultimoOidItem = oidItem;
            }

            // The integration fallback runs before the default, so an integrating item's value
            // takes priority over the default. It is skipped when no OID was collected or when the
            // parameter is FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO.
            if (oidsFiliaisValidas.Count > 0 && input.NomeInterno != Enterprise.Utils.Parametros.NucleoComercial.Filial.FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO)
                        {
                var integrados = ObterFiliaisIntegradas(oidsFiliaisValidas, dbContext);

                var semValorDesseParametro = output.Itens.Where(x => string.IsNullOrWhiteSpace(x.ValorParametro)).ToList();

                foreach (var filial in semValorDesseParametro)
                {
                    // A value is copied only when the integrating OID is above 7, is itself among
                    // the requested items and its entry is non-blank at this point.
                    var oidFilialintegrada = integrados.Filiais.Where(x => x.Oid == filial.ItemOid)?.FirstOrDefault()?.OidFilialIntegradora;
                    if (oidFilialintegrada != null && oidFilialintegrada > 7)
                    {
                        var itemFilialIntegrada = output.Itens.Where(x => x.ItemOid == oidFilialintegrada).FirstOrDefault();
                        if (itemFilialIntegrada != null && !string.IsNullOrWhiteSpace(itemFilialIntegrada.ValorParametro))
                            filial.ValorParametro = itemFilialIntegrada.ValorParametro;

                    }

                }
            }

            // Anything still blank after both steps gets the item-1 default, if that default is
            // non-blank.
            if (!string.IsNullOrWhiteSpace(valorPadrao))
            {
                var semValor = output.Itens.Where(x => string.IsNullOrWhiteSpace(x.ValorParametro)).ToList();
                semValor.ForEach(x => x.ValorParametro = valorPadrao);
            }

            return output;
        }

        /// <summary>
        /// Makes one call for the integration mapping of all collected OIDs.
        /// </summary>
        private static ListarFiliaisIntegradasEstoqueMultiOutput ObterFiliaisIntegradas(List<int> oidsFiliais, EnterpriseDBContext dbContext)
        {
            var filiaisIntegradas = new ListarFiliaisIntegradasEstoqueMulti().Executar(new ListarFiliaisIntegradasEstoqueMultiInput { FilialOid = oidsFiliais.ToArray() }, dbContext).RBang();
            return filiaisIntegradas;
        }

        private Log log = new Log("ObterParametroItens");

        /// <summary>
        /// ConditionalWeakTable keys by context reference and does not keep the context alive, so a
        /// context's cached results go away with it; the inner dictionary is keyed by the input's
        /// equality.
        /// </summary>
        private static readonly ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroItensInput, ResultadoOperacao<ObterParametroItensOutput>>> _resultadoPorContexto = new ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroItensInput, ResultadoOperacao<ObterParametroItensOutput>>>();

        /// <summary>
        /// GetOrCreateValue creates an empty dictionary the first time a context is seen. GetOrAdd
        /// stores whatever _Executar returns, including validation errors, but not exceptions.
        /// Concurrent callers may run _Executar more than once for the same key, but only one
        /// result is kept.
        /// </summary>
        private static Func<(ObterParametroItensInput, EnterpriseDBContext), ResultadoOperacao<ObterParametroItensOutput>> _ExecutarComCache =
            input => _resultadoPorContexto.GetOrCreateValue(input.Item2).GetOrAdd(input.Item1, _ => _Executar(input.Item1, input.Item2));
    }
}
