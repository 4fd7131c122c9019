using System;
using Enterprise.Logging;

namespace Enterprise.Utils
{
	/// <summary>
	/// Converte uma exceção capturada num caso de uso em um <see cref="ResultadoOperacao{S}"/> com status de erro.
	/// </summary>
	public static class ObterResultadoOperacaoParaExcecao<S>
	{
		/// <summary>
		/// Código de erro usado para exceções não previstas.
		/// </summary>
		public const string CodigoErroExcecao = "E0000";

		/// <param name="excecao">exceção capturada</param>
		/// <param name="mensagem">mensagem a devolver no lugar da mensagem da exceção (opcional)</param>
		public static ResultadoOperacao<S> Obter(Exception excecao, string mensagem = null)
		{
			// Erro de sistema lançado pelo RBang() ou pelos casos de uso: devolve o erro original
			if (excecao is ErroSistemaException erroSistemaException && erroSistemaException.ErroSistema != null)
			{
				return ResultadoOperacao<S>.Falha(
					mensagem == null
						? erroSistemaException.ErroSistema
						: new ErroSistema { CodigoErro = erroSistemaException.ErroSistema.CodigoErro, Mensagem = mensagem });
			}

			try
			{
				new Log(nameof(ObterResultadoOperacaoParaExcecao<S>)).Error(excecao?.ToString() ?? "Exceção nula");
			}
			catch
			{
				// O registro em log não pode impedir a devolução do erro
			}

			return ResultadoOperacao<S>.Falha(new ErroSistema
			{
				CodigoErro = CodigoErroExcecao,
				Mensagem = mensagem ?? ObterMensagem(excecao)
			});
		}

		/// <summary>
		/// Mensagem da exceção; quando há exceção interna (ex.: erro do banco dentro de DbUpdateException), acrescenta a mais interna.
		/// </summary>
		private static string ObterMensagem(Exception excecao)
		{
			if (excecao == null)
				return "Erro não identificado.";

			var interna = excecao;
			while (interna.InnerException != null)
				interna = interna.InnerException;

			return interna == excecao || string.IsNullOrEmpty(interna.Message) || excecao.Message.Contains(interna.Message)
				? excecao.Message
				: $"{excecao.Message} - {interna.Message}";
		}
	}
}
