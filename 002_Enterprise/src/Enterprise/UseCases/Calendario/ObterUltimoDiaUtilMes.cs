/*
 * Finds the last business day of a given month for a branch. Executar checks the input against
 * fixed rules and the Filiais table, then starts from the month's final calendar day and steps
 * back one day at a time until _VerificarDiaUtil accepts it. A weekend day is rejected unless the
 * request is for receivables and the branch parameter allows that weekday. A date listed in the
 * branch's calendar or in any ancestor calendar is also rejected. Branch parameters come from
 * ObterParametros through three wrapped functions held as instance fields.
 */
using Enterprise.Utils;
using Enterprise.Oids;
using Enterprise.Models;
using Enterprise.Validacoes;
using System.Diagnostics.CodeAnalysis;
using Enterprise.UseCases;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using ParametrosNucleoComumFilial = Enterprise.Utils.Parametros.NucleoComum.Filial;
using ParametrosContasReceberFilial = Enterprise.Utils.Parametros.ContasReceber.Filial;

namespace Enterprise.UseCases.Calendario {

    public interface IObterUltimoDiaUtilMes {
        ResultadoOperacao<ObterUltimoDiaUtilMes.Output> Executar(ObterUltimoDiaUtilMes.Input input, DB.EnterpriseDBContext dbContext);
    }

    /// <summary>Caso de uso para obter o último dia útil de um mês, conforme o calendário e os parâmetros da filial.</summary>
    public class ObterUltimoDiaUtilMes : IObterUltimoDiaUtilMes {

        public record Input {

            public int Mes { get; set; }

            public int Ano { get; set; }
            
            public int FilialOid { get; set; }
            
            public bool ContaReceber { get; set; }

        }
        

        public record Output {

            public DateTime UltimoDiaUtilMes { get; set; }

        }

        public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext) {
            try {
                // A validation failure comes back as a Falha carrying the E000A system error; only
                // valid input reaches the date search.
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema)) {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }
                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            } catch(Exception excecao) {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        [SuppressMessage("", "S2291")]
        private static bool _ExecutarValidacoes(Input input, DB.EnterpriseDBContext dbContext, out ErroSistema erroSistema) {
            // With Ano above 0, the ToString length check limits the year to 1000..9999. The
            // branch must both be above Oid 7 and exist in Filiais, which costs one database
            // query.
            ResultadoValidacao<Input> validacoes = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.Ano > 0, "Informe o ano.")
                .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
                .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
                .Adicionar(p => p.FilialOid > 7, "O Oid da filial deve ser maior que 7.")
                .Adicionar(p => dbContext.Filiais.Any(q => q.Oid == p.FilialOid), p => $"Filial de Oid [{p.FilialOid}] não encontrada.")
                .Executar();

            if (!validacoes.DadosValidos) {
                // The pipeline's combined message is passed to ObterMensagemErro under the
                // %mensagem key to build the final text.
                erroSistema = new ErroSistema {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar(
                        "E000A",
                        new Dictionary<string, string> {
                            ["%mensagem"] = validacoes.Mensagem
                        })
                };
                return false;
            }
            erroSistema = null;
            return true;
        }
        
        private Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext) {
            // DaysInMonth accounts for month length and leap years, so the search starts on the
            // true last day, such as February 29 in a leap year.
            Output output = new Output {
                UltimoDiaUtilMes = new DateTime(input.Ano, input.Mes, DateTime.DaysInMonth(input.Ano, input.Mes))
            };
            // Each rejected day costs another holiday lookup through the calendar chain. For
            // example, a month ending on a Sunday, with weekends not allowed, steps back twice to
            // Friday, provided Friday is not a holiday.
            while (!_VerificarDiaUtil(output.UltimoDiaUtilMes, input.FilialOid, input.ContaReceber, dbContext)) {
                output.UltimoDiaUtilMes = output.UltimoDiaUtilMes.AddDays(-1);
            }
            return output;
        }
        
        private bool _VerificarDiaUtil(DateTime data, int oidFilial, bool contaReceber, DB.EnterpriseDBContext dbContext) {
            bool diaUtil = true;
            if (data.DayOfWeek == DayOfWeek.Saturday) {
                // Saturday counts as a business day only when ContaReceber is true and the branch
                // parameter is S in any case; when ContaReceber is false the parameter is never
                // fetched.
                if (!contaReceber || !_ObterParametroConsiderarSabadoDiaUtil((oidFilial, dbContext))) {
                    diaUtil = false;
                }
            } else if (data.DayOfWeek == DayOfWeek.Sunday) {
                if (!contaReceber || !_ObterParametroConsiderarDomingoDiaUtil((oidFilial, dbContext))) {
                    diaUtil = false;
                }
            }
            if (diaUtil && _VerificarFeriado(data, oidFilial, dbContext)) {
                diaUtil = false;
            }
            return diaUtil;
        }
        
        private bool _VerificarFeriado(DateTime data, int oidFilial, DB.EnterpriseDBContext dbContext) {
            // A branch without a numeric calendar parameter gets 7, which fails the loop test at
            // once, so no holiday is ever found for it.
            int calendarioOid = _ObterParametroCalendarioCorrente((oidFilial, dbContext));
            while (calendarioOid > 7) {
                bool contemDiaNoCalendario = dbContext.DiasDiferentes
                    .Where(p => p.CalendarioOid == calendarioOid)
                    .Where(p => p.Data.Value.Date == data.Date)
                    .Any();
                if (contemDiaNoCalendario) {
                    return true;
                }
                // Moves to the parent calendar. A missing row makes FirstOrDefault yield 0 and
                // ends the loop, so the walk stops at the first calendar whose parent is 7 or
                // below.
                calendarioOid = dbContext.Calendarios
                    .Where(p => p.Oid == calendarioOid)
                    .Select(p => p.OidCalendarioPai)
                    .FirstOrDefault();
            }
            return false;
        }
        
        /// <summary>
        /// The lambda takes the (branch Oid, context) pair as its one argument and is wrapped by
        /// MemoizeOneArgument. Because this is an instance field, a new wrapper is created with
        /// each ObterUltimoDiaUtilMes object.
        /// </summary>
        private readonly Func<(int, DB.EnterpriseDBContext), bool> _ObterParametroConsiderarSabadoDiaUtil = new MemoizeOneArgument<(int, DB.EnterpriseDBContext), bool>(((int, DB.EnterpriseDBContext) p) => {
            (int oidFilial, DB.EnterpriseDBContext dbContext) = p;
            ObterParametroInput oi = new ObterParametroInput {
                NomeInterno = ParametrosContasReceberFilial.CONSIDERAR_SABADO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR,
                OidItem = oidFilial
            };
            ObterParametroOutput oo = new ObterParametros().Executar(oi, dbContext, true).RBang();
            // Only a value equal to S, ignoring case, allows the weekday; a null output, a null
            // value or any other text gives false.
            if (oo?.Valor != null && string.Compare(oo.Valor, "S", true) == 0) {
                return true;
            }
            return false;
        }).Memoize();
        
        private readonly Func<(int, DB.EnterpriseDBContext), bool> _ObterParametroConsiderarDomingoDiaUtil = new MemoizeOneArgument<(int, DB.EnterpriseDBContext), bool>(((int, DB.EnterpriseDBContext) p) => {
            (int oidFilial, DB.EnterpriseDBContext dbContext) = p;
            ObterParametroInput oi = new ObterParametroInput {
                NomeInterno = ParametrosContasReceberFilial.CONSIDERAR_DOMINGO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR,
                OidItem = oidFilial
            };
            ObterParametroOutput oo = new ObterParametros().Executar(oi, dbContext, true).RBang();
            if (oo?.Valor != null && string.Compare(oo.Valor, "S", true) == 0) {
                return true;
            }
            return false;
        }).Memoize();
        
        /// <summary>
        /// Returns the branch's current calendar Oid, parsed from its text parameter, or 7 when the
        /// value is absent or is not an integer.
        /// </summary>
        private readonly Func<(int, DB.EnterpriseDBContext), int> _ObterParametroCalendarioCorrente = new MemoizeOneArgument<(int, DB.EnterpriseDBContext), int>(((int, DB.EnterpriseDBContext) p) => {
            (int oidFilial, DB.EnterpriseDBContext dbContext) = p;
            ObterParametroInput oi = new ObterParametroInput {
                NomeInterno = ParametrosNucleoComumFilial.CALENDARIO_CORRENTE,
                OidItem = oidFilial
            };
            ObterParametroOutput oo = new ObterParametros().Executar(oi, dbContext, true).RBang();
            if (int.TryParse(oo?.Valor, out int resultado)) {
                return resultado;
            }
            return 7;
        }).Memoize();
        
    }

}
