/*
 * Decides whether a state registration number is valid for a given UF and wraps the answer in a
 * ResultadoOperacao. Executar first runs _ExecutarValidacoes, which only rejects a null input and
 * returns error E000A. If that passes, _ContinuarAposValidacoes computes the flag. Any exception
 * along the way is caught and converted into a failure result instead of propagating.
 */
using System;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.InscricaoEstadual
{
    public class ValidarInscricaoEstadual : IValidarInscricaoEstadual
    {
		public ResultadoOperacao<Output> Executar(Input input)
		{
			try
			{
				// Validation must run first because _ContinuarAposValidacoes reads input's
				// properties, so a null input would otherwise throw.
				if (_ExecutarValidacoes(input, out var erroSistema) == false)
				{
					return ResultadoOperacao<Output>.Falha(erroSistema);
				}

				return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input));
			}
            #pragma warning disable CA1031
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
            #pragma warning restore CA1031
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
			var resultadoValidacao =
				new PipelineValidacoes<Input>(input)
					.Adicionar(p => p != null, $"Dados de entrada inválidos.")
					.Executar();

			if (resultadoValidacao.DadosValidos == false)
			{
				// The message template for E000A has its "%mensagem" placeholder filled with the
				// pipeline's own message.
				var erro = new ObterMensagemErro().Executar("E000A", new() { ["%mensagem"] = resultadoValidacao.Mensagem });

				erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = erro };

				return false;
			}

			erroSistema = null;

			return true;
        }

        private static Output _ContinuarAposValidacoes(Input input)
        {
			var output = new Output();

			// For UF "EX" in any letter case, no check-digit validation happens. The number counts
			// as valid only when it is blank or whitespace, or equals "ISENTO" after trimming.
			if (string.Compare(input.UF, "EX", StringComparison.OrdinalIgnoreCase) == 0)
			{
				output.InscricaoEstadualValida =
					string.IsNullOrWhiteSpace(input.InscricaoEstadual) ||
					string.Compare(input.InscricaoEstadual.Trim(), "ISENTO", StringComparison.OrdinalIgnoreCase) == 0;

			}
			else
			{
				output.InscricaoEstadualValida = ValidadorInscricaoEstadual.Validar(input.UF, RemoverMascara(input.InscricaoEstadual));
			}

			return output;
        }

		private static string RemoverMascara(string valor)
		{
			// Strips dots, slashes, hyphens, commas and spaces, so "12.345.678-9" becomes
			// "123456789". A null value throws here, and Executar's catch turns that into a
			// failure result.
			return
				valor
					.Replace(".", string.Empty)
					.Replace("/", string.Empty)
					.Replace("-", string.Empty)
					.Replace(",", string.Empty)
					.Replace(" ", string.Empty);
		}

		public record Input
		{
			public string InscricaoEstadual { get; set; }
			public string UF { get; set; }
		}

        public record Output
        {
			public bool InscricaoEstadualValida { get; set; }
		}
    }
}
