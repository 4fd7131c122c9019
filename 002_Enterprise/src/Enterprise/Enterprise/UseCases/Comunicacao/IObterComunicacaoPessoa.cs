using Enterprise.UseCases.Comunicacao;
using Enterprise.DB.Enumeradores;

#nullable disable

namespace Enterprise.UseCases.Comunicacao
{
	public interface IObterComunicacaoPessoa
	{
		ResultadoOperacao<ComunicacaoOutput> Executar(int oidPessoa, int oidComunicacao, EnterpriseDBContext dbContext);
	}
}
