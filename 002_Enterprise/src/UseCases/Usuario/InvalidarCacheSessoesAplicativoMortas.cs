/*
 * Invalidates a cached application session for each distinct session OID in the request, then
 * reports how many OIDs were given and how many caches were actually invalidated. The input first
 * goes through a validation pipeline. A failed check returns a validation error with its message,
 * and any exception is turned into an operation result by the shared helper.
 */
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Usuario
{
	public class InvalidarCacheSessoesAplicativoMortas
	{
		public ResultadoOperacao<InvalidarCacheSessoesAplicativoMortasOutput> Executar(InvalidarCacheSessoesAplicativoMortasInput input)
		{
			try
			{
				var validacoes = _ExecutarValidacoes(input);

				if (!validacoes.DadosValidos)
				{
					return ResultadoOperacao<InvalidarCacheSessoesAplicativoMortasOutput>.ErroValidacao(validacoes.Mensagem);
				}

				// Duplicates are dropped, so the counts refer to distinct OIDs. For example, input
				// [9, 9, 12] yields [9, 12] and QuantidadeSessoesInformadas 2.
				var oidsSessoes = input.OidsSessoesAplicativo
					.Where(x => x > 7)
					.Distinct()
					.ToList();

				var quantidadeCachesInvalidados = 0;

				foreach (var oid in oidsSessoes)
				{
					// Only OIDs for which this call returns true are counted. If only 12 succeeds,
					// QuantidadeSessoesComCacheInvalidado is 1.
					if (ValidarToken.InvalidarCacheSessaoAplicativo(oid))
					{
						quantidadeCachesInvalidados++;
					}
				}

				return ResultadoOperacao<InvalidarCacheSessoesAplicativoMortasOutput>.Sucesso(new InvalidarCacheSessoesAplicativoMortasOutput()
				{
					OidsSessoesAplicativo = oidsSessoes,
					QuantidadeSessoesInformadas = oidsSessoes.Count,
					QuantidadeSessoesComCacheInvalidado = quantidadeCachesInvalidados
				});
			}
			catch (Exception ex)
			{
				return Utils.ObterResultadoOperacaoParaExcecao<InvalidarCacheSessoesAplicativoMortasOutput>.Obter(ex);
			}
		}

		private ResultadoValidacao<InvalidarCacheSessoesAplicativoMortasInput> _ExecutarValidacoes(InvalidarCacheSessoesAplicativoMortasInput input)
		{
			var pipelineValidator = new PipelineValidacoes<InvalidarCacheSessoesAplicativoMortasInput>(input)
				.Adicionar(dados => dados != null, "Dados da requisição não informados.")
				.Adicionar(dados => dados?.OidsSessoesAplicativo != null, "Lista de sessões não informada.")
				.Adicionar(dados => dados.OidsSessoesAplicativo.Any(), "Lista de sessões vazia.")
				.Adicionar(dados => dados.OidsSessoesAplicativo.All(x => x > 7), "Todos os OIDs de sessão devem ser maiores que 7.");

			return pipelineValidator.Executar();
		}
	}
}
