/*
 * Decides whether an inbound invoice with a given arrival date may be included retroactively under
 * online average cost. After validating the input, it reads the branch's cost-update date, and an
 * arrival strictly after that date is allowed at once. Otherwise it loads the user's company. It
 * then allows inclusion only when that company uses online average cost, is the configured default
 * company, and the arrival date is on or after the month-start limit from _ObterDataLimite.
 * Exceptions are returned as a failed result rather than thrown.
 */
using System.Globalization;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.ControleDeEstoque;
using static Enterprise.Utils.Parametros.NucleoComum;
using static Enterprise.Utils.Parametros.SistemaVendas;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    public class VerificarPermiteIncluirNotaEntradaDataRetroativa : IVerificarPermiteIncluirNotaEntradaDataRetroativa
    {
        /// <summary>
        /// Fallback day count for when the company's retroactive-days parameter is missing or not
        /// an integer.
        /// </summary>
        private const int diasDiasPermitirOperacaoDataRetroativaPadrao = 90;

        /// <summary>
        /// Nothing is stored on the instance; the context and services travel with each call into
        /// the private steps.
        /// </summary>
        public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario,
            IObterDataHoraBD obterDataHoraBD)
        {
            try
            {
                if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                return ResultadoOperacao<Output>.Sucesso(
                    _ContinuarAposValidacoes(
                        input,
                        dbContext,
                        obterDadosUsuario,
                        obterDataHoraBD));
            }
            catch (Exception e)
            {
                // Any exception from validation, parameter reads or the user lookup is turned into
                // a failed ResultadoOperacao here.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            // Besides the user and branch checks, DataChegada must be set, because an unset
            // DateTime (its default value) would otherwise pass through to the date comparisons.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(
                    p => p is not null,
                    "Dados de entrada inválidos.")
                .Adicionar(
                    p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                    p => $"Campo {nameof(p.UsuarioOid)} deve ser maior que {7}.")
                .Adicionar(
                    p => p.FilialOid > 7,
                    p => $"Campo {nameof(p.FilialOid)} deve ser maior que {7}.")
                .Adicionar(
                    p => p.DataChegada != default(DateTime),
                    "Data de chegada inválida.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // Builds error E000A, with the pipeline's message substituted for %mensagem.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar(
                        "E000A",
                        new()
                        {
                            ["%mensagem"] = resultadoValidacao.Mensagem!,
                        })!,
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private Output _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario,
            IObterDataHoraBD obterDataHoraBD)
        {
            // Refusal is the default; only the two branches below can grant permission.
            bool permite = false;

            // Null when the branch has no cost-update date or its text does not parse, which sends
            // the flow to the retroactive-limit check.
            DateTime? dataAtualizacaoCusto = _ObterParametroDataAtualizacaoCusto(input.FilialOid, dbContext);

            // Strictly greater, and the parsed date carries no time of day, so an arrival later on
            // that same day still passes while one at exactly midnight does not.
            if (dataAtualizacaoCusto is not null && input.DataChegada > dataAtualizacaoCusto)
            {
                permite = true;
            }
            else
            {
                // The user's company selects which company-level parameters are read below.
                var dadosUsuario = obterDadosUsuario.Executar(input.UsuarioOid, dbContext).RBang();

                bool utilizaCustoMedio = _ObterParametroUtilizaCalculoCustoMedioOnline(dadosUsuario.OidEmpresa, dbContext);
                int empresaPadraoCustoMedio = _ObterParametroEmpresaPadraoCustoMedioOnline(dbContext);

                // With the flag off, or with a company other than the default (0 when the
                // parameter is missing or non-numeric), inclusion stays refused.
                if (utilizaCustoMedio && empresaPadraoCustoMedio == dadosUsuario.OidEmpresa)
                {
                    DateTime dataLimite = _ObterDataLimite(dadosUsuario.OidEmpresa, dbContext, obterDataHoraBD);

                    // Inclusive comparison against the first day of the limit month, so any
                    // arrival within that month qualifies.
                    if (input.DataChegada >= dataLimite)
                    {
                        permite = true;
                    }
                }
            }

            return new()
            {
                Permite = permite,
            };
        }

        /// <summary>
        /// Goes back the configured days from the database's current date and snaps to the 1st of
        /// the resulting month at midnight. For example, with the 90-day default, a result on the
        /// 20th of a month becomes the 1st of that month.
        /// </summary>
        public DateTime _ObterDataLimite(int empresaOid, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            DateTime dataAtual = obterDataHoraBD.Executar(dbContext);

            int diasPermitirOperacaoRetroativa = _ObterParametroDiasPermitirOperacaoDataRetroativa(empresaOid, dbContext);

            DateTime dataLimite = dataAtual.AddDays(diasPermitirOperacaoRetroativa * -1);

            return new DateTime(
                dataLimite.Year,
                dataLimite.Month,
                1);
        }

        /// <summary>
        /// True only for S, compared without regard to case; anything else, including no value, is
        /// false.
        /// </summary>
        private static bool _ObterParametroUtilizaCalculoCustoMedioOnline(
            int empresaOid,
            EnterpriseDBContext dbContext)
        {
            var inputParametro = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.UTILIZA_CALCULO_CUSTO_MEDIO_ONLINE,
                OidItem = empresaOid,
            };

            var obterParametroOutput = new ObterParametros()
                .Executar(inputParametro, dbContext, true)
                .RBang();

            var valor = obterParametroOutput?.Valor;

            if (valor is not null && string.Compare(valor, "S", true) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Read with OidItem 1 rather than a company id; yields 0 when the value is absent or not
        /// an integer.
        /// </summary>
        private static int _ObterParametroEmpresaPadraoCustoMedioOnline(
            EnterpriseDBContext dbContext)
        {
            var inputParametro = new ObterParametroInput()
            {
                NomeInterno = Parametros.NucleoComum.Geral.EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE,
                OidItem = 1,
            };

            var obterParametroOutput = new ObterParametros()
                .Executar(inputParametro, dbContext, true)
                .RBang();

            var valor = obterParametroOutput?.Valor;

            if (valor is not null && int.TryParse(valor, out int result))
                return result;
            else
                return 0;
        }

        /// <summary>
        /// Falls back to the 90-day constant when the company value is absent or not an integer.
        /// </summary>
        private static int _ObterParametroDiasPermitirOperacaoDataRetroativa(
            int empresaOid,
            EnterpriseDBContext dbContext)
        {
            var inputParametro = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CUSTO_MEDIO_ONLINE_DIAS_OPERACAO_RETROATIVA,
                OidItem = empresaOid,
            };

            var obterParametroOutput = new ObterParametros()
                .Executar(inputParametro, dbContext, true)
                .RBang();

            var valor = obterParametroOutput?.Valor;

            if (valor is not null && int.TryParse(valor, out int result))
                return result;
            else
                return diasDiasPermitirOperacaoDataRetroativaPadrao;
        }

        /// <summary>
        /// The value must match dd/MM/yy exactly under the invariant culture, and the two-digit
        /// year is expanded by that culture's calendar. Any other format returns null instead of
        /// failing.
        /// </summary>
        private static DateTime? _ObterParametroDataAtualizacaoCusto(int filialOid, EnterpriseDBContext dbContext)
        {
            var inputParametro = new ObterParametroInput()
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.DATA_ATUALIZACAO_CUSTO,
                OidItem = filialOid,
            };

            var obterParametroOutput = new ObterParametros()
                .Executar(inputParametro, dbContext, true)
                .RBang();

            var valor = obterParametroOutput?.Valor;

            if (valor is not null && DateTime.TryParseExact(valor, "dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                return result;
            else
                return null;
        }

        public record Input
        {
            public DateTime DataChegada { get; set; }

            public int FilialOid { get; set; }

            public int UsuarioOid { get; set; }
        }

        public record Output
        {
            public bool Permite { get; set; }
        }
    }
}
