/*
 * Contract that receives IObterDadosUsuario and IObterDataHoraBD on each call alongside its Input
 * and database context. Its parameter list matches
 * IVerificarPermiteIncluirNotaEntradaDataRetroativa except for the Input and Output types.
 * Nullable annotations are disabled in this file.
 */
using Enterprise.UseCases.Usuario;

#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
	public interface IVerificarPermiteExcluirNotaEntradaDataRetroativa
	{
		ResultadoOperacao<VerificarPermiteExcluirNotaEntradaDataRetroativa.Output> Executar(VerificarPermiteExcluirNotaEntradaDataRetroativa.Input input,
		                                                                                    EnterpriseDBContext dbContext,
                                                                                            IObterDadosUsuario obterDadosUsuario,
                                                                                            IObterDataHoraBD obterDataHoraBD);
	}
}
