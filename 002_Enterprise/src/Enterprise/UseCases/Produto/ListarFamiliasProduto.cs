/*
 * Lists the Categoria rows whose parent id is the fixed value 22950 and whose name starts with a
 * given text, ordered by name and reduced to Oid and Nome. Executar normalises the text and turns
 * any exception into a ResultadoOperacao through ObterResultadoOperacaoParaExcecao. _ObterNoBanco
 * runs the query and builds the success result.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    using Categoria = Enterprise.Models.Categoria;
    public class ListarFamiliasProduto
    {
        public ResultadoOperacao<List<Output>> Executar(string nomeFamiliaProduto, EnterpriseDBContext dbContext)
        {
            try
            {
                // Null, empty or whitespace-only input becomes an empty prefix, so every
                // non-excluded child of 22950 is returned.
                nomeFamiliaProduto = !string.IsNullOrWhiteSpace(nomeFamiliaProduto) ? nomeFamiliaProduto : string.Empty;

                return _ObterNoBanco(nomeFamiliaProduto, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
            }
        }
        private ResultadoOperacao<List<Output>> _ObterNoBanco(string nomeFamiliaProduto, EnterpriseDBContext dbContext)
        {
            // Besides the parent and prefix checks, rows named "#Apagado#" or with Excluido set
            // are left out. The prefix match is made against the name as stored, without trimming.
            List<Categoria>? categoria = dbContext.Categorias.Where(c => c.CategoriaPaiOid == 22950 && c.Nome.StartsWith(nomeFamiliaProduto)
                                                                                                                     && c.Nome != "#Apagado#" && !c.Excluido)
                                                             .OrderBy(x => x.Nome).ToList();

            return new ResultadoOperacao<List<Output>>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = categoria != null ? categoria.Select(x => _ConverterCategoriaFamiliasProdutoParaOutput(x)).ToList() : null,
                Erro = null
            };
        }

        private Output _ConverterCategoriaFamiliasProdutoParaOutput(Categoria categoriaFamiliaProduto)
        {
            return new Output
            {
                Oid = categoriaFamiliaProduto.Oid,
                Nome = categoriaFamiliaProduto.Nome
            };
        }
        public class Output
        {
            public int Oid { get; set; }
            public string? Nome { get; set; }
        }
    }
}
