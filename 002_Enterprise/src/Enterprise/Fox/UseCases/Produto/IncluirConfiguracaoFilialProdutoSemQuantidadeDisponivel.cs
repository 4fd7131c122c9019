/*
 * Bridges a Fox caller to the use case that includes the product and branch configuration for
 * selling without available quantity. It turns the product and branch arguments into string lists,
 * runs the use case on a database context, and on success returns two Fox cursors: one row per
 * result item, and the branches that were not considered. Any exception thrown along the way
 * becomes the result built by ResultadoOperacaoFox.ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Produto
{
    public class IncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel
    {
        /// <summary>
        /// The ref arguments are only read, never reassigned; testeUnitario is handed to Obter to
        /// choose the database context.
        /// </summary>
        public ResultadoOperacaoFox Executar(ref object produtos, ref object filiais, bool testeUnitario)
        {
            try
            {
                using (var dbContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.Produto.IncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel();
                    // Each argument may be a single string or a Fox array, so "001" becomes a
                    // one-item list ["001"] and any other value goes through
                    // CursorFox.ConverterArrayFoxParaLista.
                    var param = new Enterprise.UseCases.Produto.IncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel.Input
                    {
                        CodigosProdutos = produtos is string produto ? new[] { produto }.ToList() : CursorFox.ConverterArrayFoxParaLista<string>(produtos).ToList(),
                        CodigosFiliais = filiais is string filial ? new[] { filial }.ToList() : CursorFox.ConverterArrayFoxParaLista<string>(filiais).ToList()
                    };
                    // The use case receives a new
                    // BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial instance alongside
                    // the input and context.
                    var resultado = caso.Executar(param, dbContext, new BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial());
                    // Status and Erro are copied whatever the outcome, while Resultado stays unset
                    // unless the status is SUCESSO.
                    var resultadoOperacaoFox = new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };
                    if (resultado.Status == StatusOperacao.SUCESSO)
                    {
                        // Flags become "S" or "N"; a null branch flag stays null, so the cursor
                        // keeps it apart from "N", and a missing FornecedorOid becomes 7.
                        resultadoOperacaoFox.Resultado = new Cursores
                        {
                            Produto = CursorFox.ConverterListaParaCursorFox<CursorProduto>(resultado.Resultado.Itens.Select(p => new CursorProduto
                            {
                                Produto = p.CodigoProduto,
                                Referencia = p.Referencia,
                                Descricao = p.Descricao,
                                FornecedorOid = p.FornecedorOid ?? 7,
                                Fornecedor = p.Fornecedor,
                                SemQtdeDispProduto = p.VendaSemQuantidadeDisponivelProduto ? "S" : "N",
                                Filial = p.CodigoFilial,
                                SemQtdeDispFilial = p.VendaSemQuantidadeDisponivelFilial is bool tmp ? (tmp ? "S" : "N") : null
                            })),
                            FilialNaoConsiderada = CursorFox.ConverterListaParaCursorFox<CursorFilialNaoConsiderada>(resultado.Resultado.FiliaisNaoConsideradas.Select(p => new CursorFilialNaoConsiderada
                            {
                                Filial = p.CodigoFilial,
                                Nome = p.Nome
                            }))
                        };
                    }
                    return resultadoOperacaoFox;
                }
            }
            catch (Exception ex)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }

        /// <summary>
        /// Holds the two cursors returned to the Fox caller as a single Resultado value.
        /// </summary>
        private record Cursores
        {
            public CursorFox Produto { get; set; }
            public CursorFox FilialNaoConsiderada { get; set; }
        }
        /// <summary>
        /// Column layout of each product cursor row, with the flags stored as text.
        /// </summary>
        private record CursorProduto
        {
            public string Produto { get; set; }
            public string Referencia { get; set; }
            public string Descricao { get; set; }
            public int FornecedorOid { get; set; }
            public string Fornecedor { get; set; }
            public string SemQtdeDispProduto { get; set; }
            public string Filial { get; set; }
            public string SemQtdeDispFilial { get; set; }
        }
        /// <summary>
        /// Column layout of the cursor listing the branches not considered.
        /// </summary>
        private record CursorFilialNaoConsiderada
        {
            public string Filial { get; set; }
            public string Nome { get; set; }
        }
    }
}
