/*
 * Contract paired with IVerificarPermiteExcluirNotaEntradaDataRetroativa, taking the same
 * collaborators: IObterDadosUsuario and IObterDataHoraBD in addition to its Input and database
 * context. Unlike that contract, this file carries no #nullable disable directive.
 */
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.CustoMedio
{
	public interface IVerificarPermiteIncluirNotaEntradaDataRetroativa
	{
		ResultadoOperacao<VerificarPermiteIncluirNotaEntradaDataRetroativa.Output> Executar(VerificarPermiteIncluirNotaEntradaDataRetroativa.Input input,
		                                                                                    EnterpriseDBContext dbContext,
                                                                                            IObterDadosUsuario obterDadosUsuario,
                                                                                            IObterDataHoraBD obterDataHoraBD);
	}
}
