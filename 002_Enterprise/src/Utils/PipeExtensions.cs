using System;

namespace Enterprise.Utils
{
	/// <summary>
	/// Encadeamento de funções.
	/// </summary>
	public static class PipeExtensions
	{
		/// <summary>
		/// valor.Pipe(f) é f(valor).
		/// </summary>
		public static R Pipe<T, R>(this T valor, Func<T, R> funcao) => funcao(valor);

		/// <summary>
		/// Encadeia casos de uso: se o resultado é de erro, devolve o mesmo erro sem chamar a função; senão, devolve a função aplicada ao resultado.
		/// </summary>
		public static ResultadoOperacao<R> PipeResultado<T, R>(this ResultadoOperacao<T> resultado, Func<ResultadoOperacao<T>, ResultadoOperacao<R>> funcao)
		{
			if (resultado.Status == StatusOperacao.ERRO)
				return ResultadoOperacao<R>.Falha(resultado.Erro);

			return funcao(resultado);
		}
	}
}
