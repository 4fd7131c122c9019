/*
 * Contract that returns a single ComunicacaoOutput given oidPessoa, oidComunicacao and a database
 * context.
 */
using Enterprise.UseCases.Comunicacao;

#nullable disable

namespace Enterprise.UseCases.Comunicacao
{
	public interface IObterComunicacaoPessoa
	{
		ResultadoOperacao<ComunicacaoOutput> Executar(int oidPessoa, int oidComunicacao, EnterpriseDBContext dbContext);
	}
}
