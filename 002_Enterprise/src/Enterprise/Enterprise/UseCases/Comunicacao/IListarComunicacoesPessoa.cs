/*
 * Contract that returns a List of ComunicacaoOutput given oidPessoa and an int array
 * oidsTipoComunicacao.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Comunicacao
{
	public interface IListarComunicacoesPessoa
	{
		ResultadoOperacao<List<ComunicacaoOutput>> Executar(int oidPessoa, int[] oidsTipoComunicacao, EnterpriseDBContext dbContext);
	}
}
