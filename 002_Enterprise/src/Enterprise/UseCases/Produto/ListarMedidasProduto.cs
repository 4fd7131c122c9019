/*
 * Fetches Categoria rows under the fixed parent id 22955 whose name begins with a given text,
 * ordered by name, and returns each as an Output carrying only Oid and Nome. Any exception during
 * normalisation, query or mapping is converted into a ResultadoOperacao by
 * ObterResultadoOperacaoParaExcecao. Otherwise the status is SUCESSO and Erro is null.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    using Categoria = Enterprise.Models.Categoria;
    public class ListarMedidasProduto
    {
        public ResultadoOperacao<List<Output>> Executar(string nomeMedidaProduto, EnterpriseDBContext dbContext)
        {
            try
            {
                // Blank or null input collapses to an empty prefix; for example, "  " lists every
                // non-excluded child of 22955.
                nomeMedidaProduto = !string.IsNullOrWhiteSpace(nomeMedidaProduto) ? nomeMedidaProduto : string.Empty;

                return _ObterNoBanco(nomeMedidaProduto, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
            }
        }
        private ResultadoOperacao<List<Output>> _ObterNoBanco(string nomeMedidaProduto, EnterpriseDBContext dbContext)
        {
            // Rows flagged Excluido or named exactly "#Apagado#" are dropped, and Nome is returned
            // as stored, without trimming.
            List<Categoria>? categoria = dbContext.Categorias.Where(c => c.CategoriaPaiOid == 22955 && c.Nome.StartsWith(nomeMedidaProduto)
                                                                                                                    && c.Nome != "#Apagado#" && !c.Excluido)
                                                            .OrderBy(x => x.Nome).ToList();

            return new ResultadoOperacao<List<Output>>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = categoria != null ? categoria.Select(x => _ConverterCategoriaMedidasProdutoParaOutput(x)).ToList() : null,
                Erro = null
            };
        }

        private Output _ConverterCategoriaMedidasProdutoParaOutput(Categoria categoriaMedidaProduto)
        {
            return new Output
            {
                Oid = categoriaMedidaProduto.Oid,
                Nome = categoriaMedidaProduto.Nome
            };
        }
        public class Output
        {
            public int Oid { get; set; }
            public string? Nome { get; set; }
        }
    }
}
