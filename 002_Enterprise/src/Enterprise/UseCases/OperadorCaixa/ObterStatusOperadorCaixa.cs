/*
 * Reports the latest cash-register log entry for an operator. Executar runs the validation
 * pipeline and calls _ContinuarAposValidacoes only if validation succeeds; otherwise it returns an
 * E000A error carrying the pipeline's message. The last validation rule and the continuation both
 * call the same _ObterRegistroOperadorCaixa delegate with the same input object. That delegate
 * overwrites the input's Data with its date part, so the continuation sees the normalised date.
 * Any exception raised along the way, including from the database queries, is turned into a result
 * by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.OperadorCaixa;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Enterprise.UseCases.OperadorCaixa
{
    using Enterprise.Models;

    public record ObterStatusOperadorCaixaInput
    {
        public int OidCaixa { get; set; }
        public string Operador { get; set; }
        public string Modulo { get; set; }
        /// <summary>
        /// Optional: when null, the log lookup substitutes today's date, and any time of day is
        /// dropped before matching.
        /// </summary>
        public DateTime? Data { get; set; }
    }

    public record ObterStatusOperadorCaixaOutPut
    {
        public int OidCaixa { get; set; }
        public DateTime? Data { get; set; }
        public string? CodigoGerente { get; set; }
        public string CodigoOperadorEntrada { get; set; }
        public string CodigoOperadorSaida { get; set; }
        public string? Modulo { get; set; }
    }

    public class ObterStatusOperadorCaixa
    {
        public ResultadoOperacao<ObterStatusOperadorCaixaOutPut> Executar(ObterStatusOperadorCaixaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(filtros, dbContext);

                // A validation failure is reported as status ERRO with a null Resultado, and the
                // %mensagem placeholder in the E000A text is filled with the pipeline's message.
                return validacoes.DadosValidos
                    ? _ContinuarAposValidacoes(filtros, dbContext)
                    : new ResultadoOperacao<ObterStatusOperadorCaixaOutPut>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                ["%mensagem"] = validacoes.Mensagem
                            })
                        }
                    };
            }
            catch (Exception exception)
            {
                return ObterResultadoOperacaoParaExcecao<ObterStatusOperadorCaixaOutPut>.Obter(exception);
            }
        }

        /// <summary>
        /// The first three rules check only the input, while the last two query the database, so an
        /// exception from one of those queries propagates to Executar's catch rather than becoming
        /// a validation message.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(ObterStatusOperadorCaixaInput filtros, EnterpriseDBContext dbContext) => new PipelineValidacoes<string>(null)
            .Adicionar(_ => filtros.OidCaixa > 0, "Oid do caixa deve ser maior que zero.")
            .Adicionar(_ => filtros.Operador != null && filtros.Operador.Length > 0, "Deve ser informado o código do operador.")
            .Adicionar(_ => filtros.Modulo != null && "ECF,CKO".Contains(filtros.Modulo), "Deve ser informado o módulo (ECF ou CKO).")
            .Adicionar(_ => _ObterCaixa(filtros.OidCaixa, dbContext) != null, $"Caixa não encontrado {filtros.OidCaixa}")
            .Adicionar(_ => _ObterRegistroOperadorCaixa((filtros, dbContext)) != null,
                $"Falha ao obter registro de operação para o caixa {filtros.OidCaixa}, operador {filtros.Operador} ")
            .Executar();

        private Func<int, EnterpriseDBContext, CaixaBancaria> _ObterCaixa = new Func<int, EnterpriseDBContext, CaixaBancaria>((oidCaixa, dbContext) =>
        {
            // SingleOrDefault yields null when no register has this Oid and throws if more than
            // one does.
            CaixaBancaria resultado = dbContext.CaixaBancaria.Where(x => x.Oid == oidCaixa).SingleOrDefault();
            dbContext.DisposeEntity(resultado);
            return resultado;
        }).Memoize();

        private Func<(ObterStatusOperadorCaixaInput, EnterpriseDBContext), ObterStatusOperadorCaixaOutPut> _ObterRegistroOperadorCaixa = new Func<(ObterStatusOperadorCaixaInput, EnterpriseDBContext), ObterStatusOperadorCaixaOutPut>((input) =>
        {
            input.Item1.Data = (input.Item1.Data ?? DateTime.Now).Date;

            // Among the logs that match register, date, module and entry operator, ordering by
            // Item and taking the last one picks the highest Item; with entries numbered 1, 2 and
            // 3, the entry with Item 3 is returned.
            LogOperadorCaixa log = input.Item2.LogOperadorCaixas.Where(x => x.CaixaOid == input.Item1.OidCaixa && x.Data == input.Item1.Data &&
            x.Modulo == input.Item1.Modulo && x.CodigoOperadorEntrada == input.Item1.Operador).OrderBy(x => x.Item).LastOrDefault();

            // Trim is called on the three codes with no null check, so a null code in the log
            // raises an exception; when no log matches, an output with OidCaixa 0 is returned
            // instead of null.
            var resultado = log != null
                ? new ObterStatusOperadorCaixaOutPut
                {
                    OidCaixa = log.CaixaOid,
                    Data = log.Data,
                    CodigoGerente = log.CodigoGerente.Trim(),
                    CodigoOperadorEntrada = log.CodigoOperadorEntrada.Trim(),
                    CodigoOperadorSaida = log.CodigoOperadorSaida.Trim()
                }
                : new ObterStatusOperadorCaixaOutPut { OidCaixa = 0 };

            return resultado;
        }).Memoize();

        public ResultadoOperacao<ObterStatusOperadorCaixaOutPut> _ContinuarAposValidacoes(ObterStatusOperadorCaixaInput filtros, EnterpriseDBContext dbContext)
        {
            // This lookup receives the same filtros whose Data was already normalised during
            // validation, and its fields are copied into a new output returned with status SUCESSO
            // and no error.
            ObterStatusOperadorCaixaOutPut dadosCaixa = _ObterRegistroOperadorCaixa((filtros, dbContext));

            return new ResultadoOperacao<ObterStatusOperadorCaixaOutPut>
            {
                Erro = null,
                Resultado = dadosCaixa == null ? new ObterStatusOperadorCaixaOutPut { OidCaixa = 0 } : new ObterStatusOperadorCaixaOutPut
                {
                    OidCaixa = dadosCaixa.OidCaixa,
                    Data = dadosCaixa.Data,
                    CodigoGerente = dadosCaixa.CodigoGerente,
                    CodigoOperadorEntrada = dadosCaixa.CodigoOperadorEntrada,
                    CodigoOperadorSaida = dadosCaixa.CodigoOperadorSaida
                },
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
