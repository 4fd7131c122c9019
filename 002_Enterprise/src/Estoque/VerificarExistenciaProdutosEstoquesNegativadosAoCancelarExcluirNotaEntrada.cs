/*
 * Checks whether cancelling or deleting an entry note would drive any branch stock below zero.
 * Executar validates the order number and then runs a single LINQ query over the note's items. The
 * query finds products whose branch stock is smaller than the converted quantity the item brought
 * in. The result carries a flag plus a message listing those products, and nothing is written to
 * the database.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Enterprise.UseCases.Estoque
{
    public class VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntrada
    {
        /// <summary>
        /// A failed check yields an ERRO result with code E000A and the pipeline message in
        /// %mensagem. Exceptions, including database errors from the query, become a result through
        /// ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput> Executar(VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacao = _ExecutarValidacoes(input, dbContext);
                if (validacao.DadosValidos)
                    return _ContinuarAposValidacoes(input, dbContext);
                return new ResultadoOperacao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacao.Mensagem } }) }
                };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput> _ExecutarValidacoes(VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput input, EnterpriseDBContext dbContext)
        {
            var pipeline =
                new PipelineValidacoes<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput>(input)
                        .Adicionar(p => input.NumeroOrdem > 7, "Número de ordem inválido.");
            return pipeline.Executar();
        }

        private static ResultadoOperacao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput> _ContinuarAposValidacoes(VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput input, EnterpriseDBContext dbContext)
        {
            // Keeps items of the given order whose note is marked Atualizado and whose product has
            // a stock row in the item's own branch that would go negative once the item's quantity
            // times its conversion factor is removed. For example, stock 10, quantity 3 and factor
            // 5 give 10 - 15 = -5, so the item is listed. ToList runs the query once. An item
            // matching several stock rows still appears once, but two items of the same product
            // appear twice.
            var itensQueSairaoNotaEntrada =
                dbContext.ItensNotasFiscaisEntradas
                    .Where(p => p.NumeroOrdem == input.NumeroOrdem)
                    .Where(p => p.Nota.Atualizado == true)
                    .Where(p => p.Produto.ItensFiliaisEstoques.Any(q => q.CodigoFilial == p.CodigoFilial && q.Quantidade - (p.Quantidade * p.FatorConversao) < 0))
                    .Select(p => new { p.CodigoProduto, p.Produto.DescricaoCurta })
                    .ToList();
            string MensagemUsuario = string.Empty;
            if (itensQueSairaoNotaEntrada.Count > 0)
            {
                // The first product follows "Produto(s): " on the same line, and each further one
                // starts a new line as "code - short description".
                MensagemUsuario = "Ao cancelar a nota fiscal o estoque vai ficar negativo, sendo necessário informar senha de liberação para prosseguir com o cancelamento." + Environment.NewLine +
                                    "Produto(s): " + string.Join(Environment.NewLine, itensQueSairaoNotaEntrada.Select(p => $"{p.CodigoProduto} - {p.DescricaoCurta}"));

            }
            // ExistemNegativos is true exactly when at least one item was found, which matches
            // whether the message was filled.
            return new ResultadoOperacao<VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaOutput
                {
                    ExistemNegativos = itensQueSairaoNotaEntrada.Count > 0,
                    MensagemUsuario = MensagemUsuario,
                }
            };
        }
    }


    /// <summary>
    /// Carries only the order number of the entry note whose items are checked.
    /// </summary>
    public record VerificarExistenciaProdutosEstoquesNegativadosAoCancelarExcluirNotaEntradaInput
    {
        public int NumeroOrdem { get; set; }
    }

}
