/*
 * Contract for VerificarPermiteCancelarNota that receives an IObterDadosUsuario on each call.
 * Unlike IVerificarPermiteExcluirNotaEntradaDataRetroativa, it gets no IObterDataHoraBD.
 */
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.CustoMedio
{
	public interface IVerificarPermiteCancelarNota
	{
		ResultadoOperacao<VerificarPermiteCancelarNota.Output> Executar(VerificarPermiteCancelarNota.Input input,
																		EnterpriseDBContext dbContext,
                                                                        IObterDadosUsuario obterDadosUsuario);
	}
}
