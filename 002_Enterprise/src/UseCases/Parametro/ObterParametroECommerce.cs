using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.Parametro
{
    public class ObterParametroECommerce
    {
        private Log log = new Log("ObterParametroECommerce");

        public ResultadoOperacao<ObterParametroECommerceOutput> Executar(ObterParametroECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                filtros ??= new ObterParametroECommerceInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                return !resultadoValidacao.DadosValidos ?
                        new()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{{"%mensagem", resultadoValidacao.Mensagem}})
                            }
                        }
                        : _ContinuarAposValidacoes(filtros, dbContext);
            }
            catch (Exception ex)
            {
                var resultadoErro = Utils.ObterResultadoOperacaoParaExcecao<ObterParametroECommerceOutput>.Obter(ex);

                log.Error($"Erro ao obter parâmetro para nome interno {filtros.NomeInterno}: {resultadoErro.Erro.Mensagem}");

                return resultadoErro;
            }
        }
        /// <summary>
        /// Both rules must pass: a non-empty internal name, and a platform Oid that is positive and
        /// not 7. For example, Oid 7 fails with the message naming [7].
        /// </summary>
        public ResultadoValidacao<ObterParametroECommerceInput> _ExecutarValidacoes(ObterParametroECommerceInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ObterParametroECommerceInput>(input)
                .Adicionar
                (
                    _
                        =>
                            !string.IsNullOrEmpty(input.NomeInterno),
                    "É obrigatório informar o nome interno do parâmetro e-commerce."
                )
                .Adicionar
                (
                    _
                        =>
                            input.PlataformaECommerceOid > 0 && input.PlataformaECommerceOid != 7,
                    _
                        =>
                            $"Oid da plataforma e-commerce [{input.PlataformaECommerceOid}] é inválido."
                )
                .Executar();
        }

        private ResultadoOperacao<ObterParametroECommerceOutput> _ContinuarAposValidacoes(ObterParametroECommerceInput input, EnterpriseDBContext dbContext)
        {
            return new()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _ObterParametroPorNomeInterno((input, dbContext))
            };
        }

        /// <summary>
        /// Holds one cache per EnterpriseDBContext. The table holds its contexts weakly, so a
        /// context's entries go away once that context is collected, and two contexts never share a
        /// cache. The field is static, so every ObterParametroECommerce instance using the same
        /// context shares the same entries.
        /// </summary>
        private static readonly ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<(string, int), ObterParametroECommerceOutput>> _parametroPorContexto = new ConditionalWeakTable<EnterpriseDBContext, ConcurrentDictionary<(string, int), ObterParametroECommerceOutput>>();

        /// <summary>
        /// Keys each context's cache by the pair of internal name and platform Oid, so ("X", 3) is
        /// queried once per context and later calls return the stored output. A not-found empty
        /// result is cached as well, so rows added later through the same context are not seen.
        /// GetOrAdd does not store anything when the query throws, so a duplicate error repeats on
        /// each call.
        /// </summary>
        private static Func<(ObterParametroECommerceInput, EnterpriseDBContext), ObterParametroECommerceOutput> _ObterParametroPorNomeInterno = input =>
            _parametroPorContexto.GetOrCreateValue(input.Item2).GetOrAdd((input.Item1.NomeInterno, input.Item1.PlataformaECommerceOid), _ => _ConsultarParametroPorNomeInterno(input));

        private static ObterParametroECommerceOutput _ConsultarParametroPorNomeInterno((ObterParametroECommerceInput, EnterpriseDBContext) input)
                {
                    // Joins each platform setting to its parameter definition through
                    // ParametroECommerceId, keeping only rows for the requested platform and
                    // internal name.
                    var parametrosECommerce =
                        (from pe in input.Item2.ParametrizacoesECommerce
                         join p in input.Item2.ParametrosECommerce on pe.ParametroECommerceId equals p.Id
                         where pe.PlataformaECommerceOid == input.Item1.PlataformaECommerceOid
                            && p.NomeInterno == input.Item1.NomeInterno
                         select new ObterParametroECommerceOutput
                         {
                             PlataformaECommerceOid = pe.PlataformaECommerceOid,
                             NomeInterno = p.NomeInterno,
                             Valor = pe.Valor
                         }).ToList();

                    // More than one match throws. Executar catches the exception, logs it with the
                    // internal name and returns an error result.
                    if (parametrosECommerce.Count > 1)
                    {
                        throw new Exception($"Parâmetro e-commerce [{input.Item1.NomeInterno}] duplicado para a plataforma [{input.Item1.PlataformaECommerceOid}]");
                    }

                    // With no match, a new output with default values is returned instead of null,
                    // so callers always receive an object.
                    var parametroECommerceRetorno = parametrosECommerce.Count == 1 ? parametrosECommerce[0] : new ObterParametroECommerceOutput();

                    return parametroECommerceRetorno;
                }
    }
    public record ObterParametroECommerceInput
    {
        public string NomeInterno { get; set; }
        public int PlataformaECommerceOid { get; set; }
    }
}
