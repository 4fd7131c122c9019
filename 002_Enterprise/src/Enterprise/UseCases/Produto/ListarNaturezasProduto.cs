/*
 * Returns every NaturezaProduto row, with no filter and no input beyond the context, ordered by
 * Codigo and mapped to an Output holding Codigo, a trimmed Descricao and Situacao. Executar only
 * delegates, and it converts any exception into a ResultadoOperacao. _ObterNoBanco builds the
 * success result.
 */
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    public class ListarNaturezasProduto
    {
        public ResultadoOperacao<List<Output>> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
            }
        }
        private ResultadoOperacao<List<Output>> _ObterNoBanco(EnterpriseDBContext dbContext)
        {
            // When the table is empty, the result is an empty list with SUCESSO status.
            List<NaturezaProduto>? naturezaProdutoList = dbContext.NaturezasProduto.OrderBy(x => x.Codigo).ToList();

            return new ResultadoOperacao<List<Output>>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = naturezaProdutoList != null ? naturezaProdutoList.Select(x => _ConverterNaturezaProdutoParaOutput(x)).ToList() : null,
                Erro = null
            };
        }
        private Output _ConverterNaturezaProdutoParaOutput(NaturezaProduto naturezaProdutoModel)
        {
            return new Output
            {
                Codigo = naturezaProdutoModel.Codigo,
                Descricao = naturezaProdutoModel.Descricao?.Trim(),
                Situacao = naturezaProdutoModel.Situacao
            };
        }
        public class Output
        {
            public string? Codigo { get; set; }
            public string? Descricao { get; set; }
            public char Situacao { get; set; }
        }
    }
}
