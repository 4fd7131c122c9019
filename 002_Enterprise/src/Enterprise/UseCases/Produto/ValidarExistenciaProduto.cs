using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Verifica se existe produto cadastrado (PRODUTOCAD) com o código informado.
    /// </summary>
    public class ValidarExistenciaProduto
    {
        /// <returns>Resultado true quando o produto existe; false quando não existe ou o código não foi informado.</returns>
        public ResultadoOperacao<bool> Executar(string codigoProduto, EnterpriseDBContext dbContext)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(codigoProduto))
                    return ResultadoOperacao<bool>.Sucesso(false);

                var codigo = codigoProduto.Trim();

                return ResultadoOperacao<bool>.Sucesso(dbContext.Produtos.Any(p => p.Codigo == codigo));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }
    }
}
