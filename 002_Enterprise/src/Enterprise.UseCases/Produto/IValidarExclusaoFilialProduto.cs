using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto;

/// <summary>
/// Classe para validar a exclusão de uma filial de um produto.
/// </summary>
[OperacaoContexto(Operacoes.Produto)]
public interface IValidarExclusaoFilialProduto
{
    /// <summary>
    /// Executa o caso de uso.
    /// </summary>
    /// <param name="input">Dados de entrada.</param>
    /// <param name="dbContext">Contexto do banco de dados.</param>
    /// <returns>Resultado da operação.</returns>
    ResultadoOperacao<ValidarExclusaoFilialProduto.Output> Executar(ValidarExclusaoFilialProduto.Input input, EnterpriseDBContext dbContext);
}
