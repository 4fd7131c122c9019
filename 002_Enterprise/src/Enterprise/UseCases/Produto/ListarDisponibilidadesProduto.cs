/*
 * Lists Categoria rows under the parent Oid.Categoria.DISPONIBILIDADE_DE_COMPRA whose name starts
 * with a given text, and can leave out the Oid.Categoria.NAO_DISPONIVEL_PARA_VENDA entry. Executar
 * normalises the text and turns any exception into a ResultadoOperacao. _ObterNoBanco queries and
 * orders the rows by name, and each row is reduced to its Oid and Nome.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    using Categoria = Enterprise.Models.Categoria;
    public class ListarDisponibilidadesProduto
    {
        public ResultadoOperacao<List<Output>> Executar(string nomeDisponibilidadesProduto, bool removerNaoDisponivelParaVenda, EnterpriseDBContext dbContext)
        {
            try
            {
                // Null, empty or whitespace-only input becomes an empty prefix, which matches
                // every name under the parent.
                nomeDisponibilidadesProduto = !string.IsNullOrWhiteSpace(nomeDisponibilidadesProduto) ? nomeDisponibilidadesProduto : string.Empty;

                return _ObterNoBanco(nomeDisponibilidadesProduto, removerNaoDisponivelParaVenda, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
            }
        }
        private ResultadoOperacao<List<Output>> _ObterNoBanco(string nomeDisponibilidadesProduto, bool removerNaoDisponivelParaVenda, EnterpriseDBContext dbContext)
        {
            // When removerNaoDisponivelParaVenda is true, the ternary drops the row whose Oid
            // equals NAO_DISPONIVEL_PARA_VENDA; when it is false, the term is simply true and has
            // no effect. Rows named "#Apagado#" or flagged Excluido are excluded in both cases.
            List<Categoria>? categoria = dbContext.Categorias.Where(c => c.CategoriaPaiOid == Oid.Categoria.DISPONIBILIDADE_DE_COMPRA && c.Nome.StartsWith(nomeDisponibilidadesProduto)
                                                                                                                                       && (removerNaoDisponivelParaVenda ? c.Oid != Oid.Categoria.NAO_DISPONIVEL_PARA_VENDA : true)
                                                                                                                                       && c.Nome != "#Apagado#" && !c.Excluido)
                                                                                          .OrderBy(x => x.Nome).ToList();

            return new ResultadoOperacao<List<Output>>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = categoria != null ? categoria.Select(x => _ConverterCategoriaDisponibilidadesProdutoParaOutput(x)).ToList() : null,
                Erro = null
            };
        }

        private Output _ConverterCategoriaDisponibilidadesProdutoParaOutput(Categoria categoriaDisponibilidadesProduto)
        {
            return new Output
            {
                Oid = categoriaDisponibilidadesProduto.Oid,
                Nome = categoriaDisponibilidadesProduto.Nome
            };
        }
        public class Output
        {
            public int Oid { get; set; }
            public string? Nome { get; set; }
        }
    }
}
