/*
 * Returns the Categoria rows whose parent id is the fixed value 22945 and whose name starts with a
 * given text, sorted by name and mapped to Oid and Nome inside a ResultadoOperacao. Executar
 * supplies the prefix and catches any exception. _ObterNoBanco runs the query and wraps a success
 * result, and the converter copies the two fields unchanged.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    using Categoria = Enterprise.Models.Categoria;
    public class ListarLinhasProduto
    {
        public ResultadoOperacao<List<Output>> Executar(string nomeLinhaProduto, EnterpriseDBContext dbContext)
        {
            try
            {
                // Null or whitespace-only text is treated as an empty prefix, which matches every
                // remaining child of 22945.
                nomeLinhaProduto = !string.IsNullOrWhiteSpace(nomeLinhaProduto) ? nomeLinhaProduto : string.Empty;

                return _ObterNoBanco(nomeLinhaProduto, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
            }
        }
        private ResultadoOperacao<List<Output>> _ObterNoBanco(string nomeLinhaProduto, EnterpriseDBContext dbContext)
        {
            // Rows with Excluido set and rows named exactly "#Apagado#" are filtered out in this
            // same query, so they never reach the output.
            List<Categoria>? categoria = dbContext.Categorias.Where(c => c.CategoriaPaiOid == 22945 && c.Nome.StartsWith(nomeLinhaProduto)
                                                                                                                    && c.Nome != "#Apagado#" && !c.Excluido)
                                                            .OrderBy(x => x.Nome).ToList();

            return new ResultadoOperacao<List<Output>>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = categoria != null ? categoria.Select(x => _ConverterCategoriaLinhasProdutoParaOutput(x)).ToList() : null,
                Erro = null
            };
        }

        private Output _ConverterCategoriaLinhasProdutoParaOutput(Categoria categoriaLinhaProduto)
        {
            return new Output
            {
                Oid = categoriaLinhaProduto.Oid,
                Nome = categoriaLinhaProduto.Nome
            };
        }
        public class Output
        {
            public int Oid { get; set; }
            public string? Nome { get; set; }
        }
    }
}
