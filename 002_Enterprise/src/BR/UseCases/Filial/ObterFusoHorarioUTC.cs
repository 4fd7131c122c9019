/*
 * Resolves the UTC offset configured for a branch and returns it as a sign, two-digit hours, a
 * colon and two-digit minutes. Executar first runs the validation pipeline and only then builds
 * the output, so formatting never sees a value the validator rejected. Both steps look up the
 * branch and its parameter through memoized delegates held by the instance, so repeating a (code,
 * context) pair can reuse the earlier query result. A blank parameter is valid and becomes
 * "-03:00", and any exception is turned into a failed result by ObterResultadoOperacaoParaExcecao.
 */
namespace Enterprise.UseCases.Filial
{
    using System;
    using System.Linq;
    using Enterprise.DB;
    using Enterprise.Utils;
    using static Enterprise.Utils.Parametros.NucleoComum;
    using Enterprise.Validacoes;

    public class ObterFusoHorarioUTC : IObterFusoHorarioUTC
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // On failure the out parameter carries the E000A error, which is returned as a
                // failed result without building any output.
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema? erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Rules are added in order: a non-null input, a non-blank branch code, then a well-formed
        /// offset parameter for that branch. The third rule and its message both rely on a branch
        /// code being present.
        /// </summary>
        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
        {
            var resultadoValidacao =
                new PipelineValidacoes<Input>(input)
                .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), p =>
                    $"Campo \"{nameof(p.CodigoFilial)}\" é obrigatório.")
                .Adicionar(
                    p => _ValidarPreenchimentoFusoHorarioUTC(
                        _ObterParametroFusoHorarioUTC(
                            (_ObterDadosFilial((p.CodigoFilial, dbContext)).Oid, dbContext)
                        )
                    ),
                    p => $"O parâmetro \"Fuso Horário UTC\" da filial \"{_ObterDadosFilial((p.CodigoFilial, dbContext)).Nome}\" possui um valor inválido (\"{_ObterParametroFusoHorarioUTC((_ObterDadosFilial((p.CodigoFilial, dbContext)).Oid, dbContext))}\")."
                )
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is put into the E000A template through the "%mensagem"
                // placeholder.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new() { ["%mensagem"] = resultadoValidacao.Mensagem! }),
                };

                return false;
            }

            erroSistema = null;

            return true;
        }

        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var fusoHorariUTC = _ObterParametroFusoHorarioUTC(
                (_ObterDadosFilial((input.CodigoFilial, dbContext)).Oid, dbContext)
            );

            // A blank or missing parameter passed validation and takes this fallback instead of
            // being formatted.
            if (string.IsNullOrWhiteSpace(fusoHorariUTC))
                fusoHorariUTC = "-03:00";
            else
            {
                // A value with no sign gets '+', so the slice partes[0][1..] below always removes
                // a sign and never a digit.
                if (!fusoHorariUTC.StartsWith("-") && !fusoHorariUTC.StartsWith("+"))
                    fusoHorariUTC = '+' + fusoHorariUTC;

                var partes = fusoHorariUTC.Split(':');

                (string horas, string minutos) = (
                    partes[0][1..],
                    partes.Length > 1 ?
                    partes[1] :
                    "00"
                );

                // Hours and minutes are zero-padded, so "3" becomes "+3" and then "+03:00", and
                // "-3:5" becomes "-03:05".
                fusoHorariUTC = (
                    $"{fusoHorariUTC[..1]}{horas.PadLeft(2, '0')}:{minutos.PadLeft(2, '0')}"
                );
            }

            return new()
            {
                FusoHorarioUTC = fusoHorariUTC,
            };
        }

        #region Memoize Methods

        /// <summary>
        /// Reads the offset parameter named Filial.FUSO_HORARIO_UTC for the item with the given Oid
        /// and returns its trimmed value, or null when there is no result or no value.
        /// </summary>
        private readonly Func<(int Oid, EnterpriseDBContext DBContext), string?> _ObterParametroFusoHorarioUTC =
        new MemoizeOneArgument<(int Oid, EnterpriseDBContext DBContext), string?>(p =>
        {
            (int oid, EnterpriseDBContext dbContext) = p;

            Parametro.ObterParametroInput obterParametroInput = new Parametro.ObterParametroInput()
            {
                NomeInterno = Filial.FUSO_HORARIO_UTC,
                OidItem = oid,
            };

            var resultado = new Parametro.ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

            return resultado?.Valor?.Trim();
        }).Memoize();

        /// <summary>
        /// Returns the Oid and end-trimmed name of the first branch whose code matches. If no
        /// branch matches, the result is null; the '!' only silences the nullable warning.
        /// </summary>
        private readonly Func<(string CodigoFilial, EnterpriseDBContext DBContext), DadosFilial> _ObterDadosFilial =
        new MemoizeOneArgument<(string CodigoFilial, EnterpriseDBContext DBContext), DadosFilial>(p =>
        {
            (string codigoFilial, EnterpriseDBContext dbContext) = p;

            return
                dbContext.Filiais.Where(p => p.CodigoFilial == codigoFilial)
                .Select(p => new DadosFilial()
                {
                    Oid = p.Oid,
                    Nome = p.Nome.TrimEnd(),
                })
                .FirstOrDefault()!;
        }).Memoize();

        #endregion Memoize Methods

        #region Métodos Auxiliares

        /// <summary>
        /// A blank value is valid. Otherwise only digits and at most one each of '+', '-' and ':'
        /// are allowed. Hours, after an optional leading sign, must be one or two digits up to 14.
        /// Minutes may be absent or empty, or one or two digits up to 60. For example "+5:30" and
        /// "3:" pass, while "15" fails on hours and "+-3" fails because "-3" is not all digits.
        /// </summary>
        private static bool _ValidarPreenchimentoFusoHorarioUTC(string? fusoHorarioUTC)
        {
            if (string.IsNullOrWhiteSpace(fusoHorarioUTC))
                return true;

            if (!fusoHorarioUTC.All(p => char.IsDigit(p) || p is '+' or '-' or ':'))
                return false;

            if (
                fusoHorarioUTC.Count(p => p is '-') > 1 ||
                fusoHorarioUTC.Count(p => p is '+') > 1 ||
                fusoHorarioUTC.Count(p => p is ':') > 1
            )
                return false;

            var partes = fusoHorarioUTC.Split(':');

            (string horas, string minutos) = (
                partes[0][0] is '+' or '-' ?
                partes[0][1..] :
                partes[0],
                partes.Length > 1 ?
                partes[1] :
                string.Empty
            );

            if (
                horas.Length > 2 ||
                horas.Length < 1 ||
                !horas.All(char.IsDigit) ||
                int.Parse(horas) > 14
            )
                return false;

            if (
                minutos.Length > 2 ||
                !minutos.All(char.IsDigit) ||
                (!string.IsNullOrWhiteSpace(minutos) && int.Parse(minutos) > 60)
            )
                return false;

            return true;
        }

        #endregion Métodos Auxiliares

        #region Record Classes

        public record class Input
        {
            public string CodigoFilial { get; set; } = null!;
        }

        public record class Output
        {
            public string FusoHorarioUTC { get; set; } = null!;
        }

        private record class DadosFilial
        {
            public int Oid { get; set; }

            public string Nome { get; set; } = null!;
        }

        #endregion Record Classes
    }
}
