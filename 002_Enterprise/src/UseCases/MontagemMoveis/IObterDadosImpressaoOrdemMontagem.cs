/*
 * Gathers the data for printing an assembly order. Its Input and Output come from
 * ObterDadosNotaFiscal through the static using, and the user, address and phone lookups arrive as
 * parameters.
 */
using Enterprise.DB;
using Enterprise.UseCases.Comunicacao;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.Usuario;
using static Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterDadosImpressaoOrdemMontagem
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario, IObterEnderecosPessoa obterEnderecosPessoa, IObterTelefonesPessoa obterTelefonesPessoa);
}
