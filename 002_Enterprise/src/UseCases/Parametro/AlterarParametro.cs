/*
 * Changes the value stored for one additional-data field on one item, optionally identifying the
 * item by branch code instead of by Oid. Executar replaces a null input, runs the validations, and
 * either returns the E000A error or goes on to _ContinuarAposValidacoes. That method resolves the
 * item Oid, then updates or creates the Aditivo rows and saves them in one SaveChanges call. Any
 * exception on either path, including inside the continuation, is turned into an error result
 * instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using System.Linq.Expressions;

namespace Enterprise.UseCases.Parametro
{
    public partial class AlterarParametro
    {
        public ResultadoOperacao<AlterarParametroOutput> Executar(AlterarParametroInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                Models.DadoAdicional dadoAdic = null!;

                input ??= new AlterarParametroInput();

                // The validation step also hands back, through the out parameter, the
                // DadoAdicional record that the continuation uses to match Aditivo rows.
                var resultadoValidacao = _ExecutarValidacoes(input, dbContext, out dadoAdic);

                // The validation message replaces the %mensagem placeholder in the E000A text.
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
                        : _ContinuarAposValidacoes(input, dadoAdic, dbContext);
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<AlterarParametroOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<AlterarParametroOutput> _ContinuarAposValidacoes(AlterarParametroInput input, Models.DadoAdicional dadoAdicional, EnterpriseDBContext dbContext)
        {
            // A non-blank branch code takes priority and overwrites any OidItem the caller
            // supplied, so the saved row and the returned ItemOid both use the looked-up Oid.
            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                input.OidItem = _ObterOidFilialPeloCodigo.Invoke((input.CodigoFilial, dbContext));
            }

            Aditivo? aditivoExistente = null;
            var todosAditivos = dbContext.Aditivos.Where(a => a.ItemOid == input.OidItem && a.DadoAdicionalOid == dadoAdicional.Oid).ToList();

            // If several rows match the same item and field, the first is kept and updated and the
            // rest are deleted, so after saving at most one row remains per pair.
            if (todosAditivos.Count > 0)
            {
                aditivoExistente = todosAditivos[0];
                aditivoExistente.ValorTexto = input.NovoValor;
                dbContext.Update(aditivoExistente);

                for (int i = 1; i < todosAditivos.Count; i++)
                {
                    dbContext.Remove(todosAditivos[i]);
                }
            }
            else if (input.OidItem > 1)
            {
                aditivoExistente = new()
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    DadoAdicionalOid = dadoAdicional.Oid,
                    ItemOid = input.OidItem,
                    ValorTexto = input.NovoValor
                };
                dbContext.Add(aditivoExistente);
            }
            dbContext.SaveChanges();

            return new()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new()
                {
                    ItemOid = input.OidItem,
                    NomeInterno = input.NomeInterno,
                    AditivoOid = aditivoExistente.Oid,
                    Valor = aditivoExistente.ValorTexto
                }
            };
        }

        /// <summary>
        /// Reads the OID column of FILIALCAD where FILIAL equals the code, keyed by the pair of
        /// code and context. It is an instance field, so any reuse is limited to this
        /// AlterarParametro object.
        /// </summary>
        private Func<(string, EnterpriseDBContext), int> _ObterOidFilialPeloCodigo =
                new Utils.MemoizeOneArgument<(string, EnterpriseDBContext), int>(
                (input)
                    =>
                        ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.Item1, input.Item2)
                ).Memoize();
    }
    public record AlterarParametroInput
    {
        public string NomeInterno { get; set; }
        public int OidItem { get; set; }
        /// <summary>
        /// May be null and is then stored as a null ValorTexto.
        /// </summary>
        public string? NovoValor { get; set; }
        public string? CodigoFilial { get; set; }
    }

    public record AlterarParametroOutput
    {
        public int ItemOid { get; set; }
        public int AditivoOid { get; set; }
        public string NomeInterno { get; set; }
        public string? Valor { get; set; }
    }
}
