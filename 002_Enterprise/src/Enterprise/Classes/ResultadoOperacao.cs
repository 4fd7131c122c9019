/*
 * Wraps an operation's outcome. The factories set Status, Resultado and Erro together: success
 * leaves Erro null, and failure leaves Resultado at its default. RBang turns a failed result into
 * an ErroSistemaException.
 */
namespace Enterprise
{
	public class ResultadoOperacao<S> 
	{
		public StatusOperacao Status { get; set; }

		public S Resultado { get; set; }

		public ErroSistema Erro { get; set; }

		public static ResultadoOperacao<S> Sucesso(S resultado = default)
		{
			return new()
			{
				Erro = null,
				Status = StatusOperacao.SUCESSO,
				Resultado = resultado
			};
		}

		public static ResultadoOperacao<S> Falha(ErroSistema erro)
		{
			return new()
			{
				Erro = erro,
				Status = StatusOperacao.ERRO,
				Resultado = default
			};
		}

		public static ResultadoOperacao<S> ErroValidacao(string mensagem)
		{
			return new()
			{
				Status = StatusOperacao.ERRO,
				Resultado = default,
				Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = mensagem }
			};
		}

		/// <summary>
		/// Se der BANG!
		/// </summary>
		public S RBang()
		{
			// Only ERRO throws; any other status returns Resultado, even when it is the default
			// value.
			if (Status == StatusOperacao.ERRO)
				throw new ErroSistemaException(Erro);

			return Resultado;
		}
					
	}
}
