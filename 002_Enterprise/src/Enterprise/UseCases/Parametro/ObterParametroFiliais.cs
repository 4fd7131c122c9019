/*
 * Resolves one named parameter to a value per branch, for the branches chosen by the input
 * filters. Executar normalizes the input, then runs _Executar either directly or through a cache
 * keyed first by the database context and then by the input record. _Executar validates before
 * calling _BuscarNoBanco. _BuscarNoBanco queries branch rows, rejects duplicates, fills blank
 * values from an integrating branch and finally falls back to a default value. Exceptions raised
 * on this path are turned into an error result and logged by Executar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Parametro
{
    public class ObterParametroFiliais
    {
        private Log log = new("ObterParametroFiliais");
        /// <summary>
        /// Returns cached results by default; pass usarCache false to query again. A null filtros
        /// becomes an empty input, which then fails validation because NomeInterno is missing.
        /// </summary>
        public ResultadoOperacao<ObterParametroFiliaisOutput> Executar(ObterParametroFiliaisInput filtros, EnterpriseDBContext dbContext, bool usarCache = true)
        {
            try
            {
                filtros ??= new ObterParametroFiliaisInput();
                // For this parameter the default value is always ignored. The flag is set before
                // the cache lookup, so it is part of the key. _BuscarNoBanco also skips
                // integrating-branch inheritance for this name.
                if (filtros.NomeInterno == Enterprise.Utils.Parametros.NucleoComercial.Filial.FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO)
                {
                    filtros.DesconsiderarValorPadrao = true;
                }
                // Cached results stay tied to this dbContext instance, so a later call on the same
                // context can return data read earlier.
                var resultado = usarCache
                    ? _ExecutarComCache((filtros, dbContext))
                    : _Executar(filtros, dbContext);

                return resultado;
            }
            catch (Exception exception)
            {
                // Exceptions from the query, the duplicate check or the integrated-branches lookup
                // end here, so callers get an error result instead of an exception.
                var resultadoOperacao = ObterResultadoOperacaoParaExcecao<ObterParametroFiliaisOutput>.Obter(exception);
                log.Error("Erro ao obter parâmetros para nome interno " + filtros.NomeInterno + ": " + resultadoOperacao.Erro.Mensagem);
                return resultadoOperacao;
            }
        }

        /// <summary>
        /// A validation failure produces an ERRO result with code E000A whose message embeds the
        /// validation text, and no query runs. With caching on, that error result is stored like a
        /// success.
        /// </summary>
        private static ResultadoOperacao<ObterParametroFiliaisOutput> _Executar(ObterParametroFiliaisInput input, EnterpriseDBContext dbContext)
        {
            var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);
            var resultado = resultadoValidacoes.DadosValidos ?
                new ResultadoOperacao<ObterParametroFiliaisOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _BuscarNoBanco(input, dbContext)
                } :
                new ResultadoOperacao<ObterParametroFiliaisOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string>(){
                                    { "%mensagem", resultadoValidacoes.Mensagem }
                                })
                    }
                };
            return resultado;
        }

        /// <summary>
        /// Public, so it can be called without querying. When it is reached through Executar the
        /// input is never null, because Executar replaces null with an empty instance.
        /// </summary>
        public static ResultadoValidacao<ObterParametroFiliaisInput> _ExecutarValidacoes(ObterParametroFiliaisInput input, EnterpriseDBContext dbContext)
        {
            var validacoes = new PipelineValidacoes<ObterParametroFiliaisInput>(input);

            validacoes.Adicionar(_ => input != null, "Input deve ser informado.");

            validacoes.Adicionar(_ => !string.IsNullOrEmpty(input.NomeInterno), "É obrigatório informar o nome interno do parâmetro.");

            return validacoes.Executar();
        }

        /// <summary>
        /// Builds one SQL query from the filters, turns each row into a working record, and then
        /// applies duplicate detection, inheritance and the default fallback in memory.
        /// </summary>
        private static ObterParametroFiliaisOutput _BuscarNoBanco(ObterParametroFiliaisInput input, EnterpriseDBContext dbContext)
        {
            // Starts as 1=1 so that every later condition can be appended with AND, whichever
            // branch adds it.
            string filtroFilial = "1=1";

            var paramsSql = new List<ParametroSQL>();
            paramsSql.Add("@NomeInterno", input.NomeInterno);
            // Precedence is fixed: explicit OIDs win over codes. Only when neither is given are
            // the user and company filters applied, possibly both. ToSqlWhereIn is handed
            // paramsSql together with the column.
            if (input.FilialOid?.Length > 0)
            {
                filtroFilial += " AND " + SqlHelper.ToSqlWhereIn("F.OID", input.FilialOid, paramsSql);
            }
            else if (input.FilialCodigo?.Length > 0)
            {
                filtroFilial += " AND " + SqlHelper.ToSqlWhereIn("F.FILIAL", input.FilialCodigo, paramsSql);
            }
            else
            {
                // UsuarioOid 7 and non-positive values skip the user restriction, and the subquery
                // repeats the same exclusion. For example, UsuarioOid 35 limits rows to the
                // branches whose OID appears as RUTILIZADO for RITEM 35 in UTILIZACAO.
                if (input.UsuarioOid > 0 && input.UsuarioOid != 7)
                {
                    paramsSql.Add("@OidUsuario", input.UsuarioOid);
                    filtroFilial += @" AND F.OID IN (SELECT U.RUTILIZADO FROM UTILIZACAO U (NOLOCK) JOIN FILIALCAD F2 (NOLOCK) ON U.RUTILIZADO = F2.OID 
                            WHERE U.RITEM = @OidUsuario AND U.RITEM > 0 AND U.RITEM <> 7)";
                }
                // The company filter applies only when EmpresaOid is above 7; 0 leaves every
                // company in.
                if (input.EmpresaOid > 7)
                {
                    paramsSql.Add("@OidEmpresa", input.EmpresaOid);
                    filtroFilial += " AND F.OIDEMPRESA = @OidEmpresa";
                }
            }

            var sql = "";

            // VALORPADRAO is always empty here. VALORITEM comes from any ADITIVO row of the branch
            // whose definition belongs to the named parameter.
            if (input.DesconsiderarValorPadrao)
            {
                sql = $@"SELECT F.FILIAL, F.OID, F.NOME, ISNULL(A.SVALOR,'') AS VALORITEM, '' VALORPADRAO
                FROM FILIALCAD F (NOLOCK)
                    LEFT JOIN ADITIVO A (NOLOCK) ON A.RITEM = F.OID AND A.RDEFINICAO IN (SELECT D.OID
	                        FROM CATEGORIA P (NOLOCK)
	                         JOIN CATEGORIA U (NOLOCK) ON U.OID = P.RSUPER  
	                         JOIN DADOADICIONAL D (NOLOCK) ON D.RTIPO = P.OID
	                        WHERE P.NOMEINTERNO = @NomeInterno
	                        AND U.RSUPER = 2020 AND U.OID < 100000)
                WHERE {filtroFilial}
                ORDER BY F.FILIAL";
            }
            else
            {
                // PADRAO is the ADITIVO row with RITEM 1 for the parameter's definition. The
                // branch's own row A is joined on PADRAO's definition, so when no such default row
                // exists, VALORITEM is empty as well.
                sql = $@"SELECT F.FILIAL, F.OID, F.NOME, ISNULL(A.SVALOR,'') AS VALORITEM, ISNULL(PADRAO.SVALOR,'') AS VALORPADRAO
                    FROM FILIALCAD F (NOLOCK)
                        LEFT JOIN ADITIVO PADRAO (NOLOCK) ON PADRAO.RITEM = 1 AND PADRAO.RDEFINICAO IN (SELECT D.OID
	                            FROM CATEGORIA P (NOLOCK)
	                             JOIN CATEGORIA U (NOLOCK) ON U.OID = P.RSUPER  
	                             JOIN DADOADICIONAL D (NOLOCK) ON D.RTIPO = P.OID
	                            WHERE P.NOMEINTERNO = @NomeInterno
	                            AND U.RSUPER = 2020 AND U.OID < 100000) AND PADRAO.OID < 100000
                        LEFT JOIN ADITIVO A (NOLOCK) ON A.RITEM = F.OID AND A.RDEFINICAO = PADRAO.RDEFINICAO
                    WHERE {filtroFilial}
                    ORDER BY F.FILIAL";
            }

            var listaResult = ExecutarSQL.Dict(sql, dbContext, paramsSql);

            // Organizar dados de CADA filial fora do SQL para evitar problemas de performance
            var filiais = new List<ObterParametroFiliaisDetalheOculto>();
            foreach (var registro in listaResult)
            {
                filiais.Add(new ObterParametroFiliaisDetalheOculto()
                {
                    FilialOid = Convert.ToInt32(registro["OID"]),
                    FilialCodigo = registro["FILIAL"]?.ToString()?.Trim() ?? "",
                    ValorNoItem = registro["VALORITEM"]?.ToString()?.Trim() ?? "",
                    ValorPadrao = registro["VALORPADRAO"]?.ToString()?.Trim() ?? ""
                });
            }

            // Verificar se return multiplos registro com a mesma filial, gerar exceção se verdadeiro.
            var filialRepetida = filiais
                .GroupBy(c => c.FilialOid)
                .Where(grp => grp.Count() > 1)
                .Select(grp => grp.Key);

            // A branch repeats when several ADITIVO rows match it, for example when several
            // definitions fall under the name. The exception becomes an error result in Executar,
            // and because it is thrown inside GetOrAdd, nothing is cached.
            if (filialRepetida.Count() > 0)
            {
                throw new Exception($"Parâmetro [{input.NomeInterno}] duplicado para a filial de oid [{filialRepetida.First()}]. Entre em contato com a GalraRo.");
            }
            // For other parameters, a branch with a blank own value can take the own value of its
            // integrating branch.
            if (input.NomeInterno != Enterprise.Utils.Parametros.NucleoComercial.Filial.FILIAL_INTEGRAR_ESTOQUE_MOVIMENTACAO)
            {
                var filiaisIntegradas = ObterFiliaisIntegradas(input, dbContext);

                var filiaisComAditivosNulosOuVazios = filiais.Where(x => string.IsNullOrWhiteSpace(x.ValorNoItem)).ToList();
                foreach (var filial in filiaisComAditivosNulosOuVazios)
                {
                    // Null when the branch is not among the integrated-branches results or has no
                    // integrator.
                    var oidFilialintegrada = filiaisIntegradas.Filiais.Where(x => x.Oid == filial.FilialOid)?.FirstOrDefault()?.OidFilialIntegradora;

                    // Integrator OIDs of 7 or below are ignored. The integrator must also be among
                    // this query's rows, so an OID filter that excludes it leaves the value blank.
                    if (oidFilialintegrada != null && oidFilialintegrada > 7)
                    {
                        var filialIntegradora = filiais.Where(x => x.FilialOid == oidFilialintegrada).FirstOrDefault();

                        if (filialIntegradora != null)
                        {
                            // Only a non-blank value is copied. If branch 10 is blank and its
                            // integrator 12 holds "S", branch 10 ends with "S". If 12 is blank
                            // too, 10 stays blank and later falls back to the default.
                            if (!string.IsNullOrWhiteSpace(filialIntegradora.ValorNoItem))
                                filial.ValorNoItem = filialIntegradora.ValorNoItem;
                        }
                    }
                }
            }
            // Each branch gets its own or inherited value when that is non-blank, otherwise the
            // default, which is empty when DesconsiderarValorPadrao is set.
            var resultado = new ObterParametroFiliaisOutput()
            {
                NomeInterno = input.NomeInterno,
                Filiais = filiais.Select(x => new ObterParametroFiliaisOutputDetalhe()
                {
                    FilialOid = x.FilialOid,
                    FilialCodigo = x.FilialCodigo,
                    ValorParametro = !string.IsNullOrWhiteSpace(x.ValorNoItem) ? x.ValorNoItem : x.ValorPadrao
                }).ToList()
            };

            return resultado;
        }

        /// <summary>
        /// Working row that keeps the branch's own value apart from the default, so inheritance
        /// fills only the own value before the fallback is chosen.
        /// </summary>
        private record ObterParametroFiliaisDetalheOculto
        {
            public int FilialOid { get; set; }
            public string FilialCodigo { get; set; }
            public string ValorNoItem { get; set; }
            public string ValorPadrao { get; set; }
        }

        /// <summary>
        /// Passes the same four filters to the integrated-branches use case so that it covers the
        /// same branch selection.
        /// </summary>
        private static ListarFiliaisIntegradasEstoqueMultiOutput ObterFiliaisIntegradas(ObterParametroFiliaisInput input, EnterpriseDBContext dbContext)
        {
            var input1 = new ListarFiliaisIntegradasEstoqueMultiInput()
            {
                EmpresaOid = input.EmpresaOid,
                UsuarioOid = input.UsuarioOid,
                FilialCodigo = input.FilialCodigo,
                FilialOid = input.FilialOid,
            };
            return new ListarFiliaisIntegradasEstoqueMulti()
                .Executar(input1, dbContext).RBang();
        }

        /// <summary>
        /// Each EnterpriseDBContext gets its own dictionary, which lives only as long as that
        /// context instance is reachable. A new context therefore starts with an empty cache.
        /// </summary>
        private static readonly ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroFiliaisInput, ResultadoOperacao<ObterParametroFiliaisOutput>>> _resultadoPorContexto =
                new ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<ObterParametroFiliaisInput, ResultadoOperacao<ObterParametroFiliaisOutput>>>();

        /// <summary>
        /// Keys compare as records, by property values, but the array properties compare by
        /// reference. Two inputs with equal but separate FilialOid arrays therefore miss each
        /// other's entry. Concurrent first calls for one key may run _Executar more than once.
        /// </summary>
        private static Func<(ObterParametroFiliaisInput, EnterpriseDBContext), ResultadoOperacao<ObterParametroFiliaisOutput>> _ExecutarComCache =
                ((ObterParametroFiliaisInput, EnterpriseDBContext) input) => _resultadoPorContexto.GetOrCreateValue(input.Item2).GetOrAdd(input.Item1, _ => _Executar(input.Item1, input.Item2));

    }
}
