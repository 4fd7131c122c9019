using System;
using Enterprise.Validacoes;

namespace Enterprise.Utils
{
	/// <summary>
	/// Executa as validações de um caso de uso e, se passarem, a operação, devolvendo um <see cref="ResultadoOperacao{S}"/>.
	/// Exceções viram resultado de erro por <see cref="ObterResultadoOperacaoParaExcecao{S}"/>.
	/// </summary>
	public static class ExecutarParaObterResultadoOperacao
	{
		public static ResultadoOperacao<S> Executar<E, S>(
			E input,
			Func<E, ResultadoValidacao<bool>> executarValidacoes,
			Func<E, S> funcaoOperacao)
		{
			try
			{
				var resultadoValidacao = executarValidacoes(input);

				if (resultadoValidacao != null && !resultadoValidacao.DadosValidos)
				{
					return ResultadoOperacao<S>.Falha(new ErroSistema
					{
						CodigoErro = string.IsNullOrEmpty(resultadoValidacao.CodigoErro) ? "E000A" : resultadoValidacao.CodigoErro,
						Mensagem = resultadoValidacao.Mensagem
					});
				}

				return ResultadoOperacao<S>.Sucesso(funcaoOperacao(input));
			}
			catch (Exception excecao)
			{
				return ObterResultadoOperacaoParaExcecao<S>.Obter(excecao);
			}
		}

		/// <summary>
		/// Executa a operação (sem validações) e devolve o resultado ou o erro.
		/// </summary>
		public static ResultadoOperacao<S> Executar<S>(Func<S> funcaoOperacao)
		{
			try
			{
				return ResultadoOperacao<S>.Sucesso(funcaoOperacao());
			}
			catch (Exception excecao)
			{
				return ObterResultadoOperacaoParaExcecao<S>.Obter(excecao);
			}
		}
	}
}
