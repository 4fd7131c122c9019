/*
 * Decides whether a CFOP code and a product both qualify under the fuel rules. It returns true
 * only when two things hold: the CFOP exists in CadastrosCFOP with classification 36847, and the
 * product has a complement row whose CodigoANP joins to an entry in CodigosANP. Both lookups run
 * against the supplied context. Any exception becomes an error result.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    using System;
    using System.Linq;
    using DB;
    using Models;
    using static System.String;

    /// <inheritdoc />
    public class ValidarProdutoCFOPCombustivel : IValidarProdutoCFOPCombustivel
    {
        /// <inheritdoc />
        public ResultadoOperacao<bool> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // The && short-circuits, so the product query runs only when the CFOP check
                // passes. A false Resultado still carries SUCESSO status, so callers must read
                // Resultado, not Status, to know the outcome.
                ResultadoOperacao<bool> resultadoOperacao = new()
                              {
                                  Status = StatusOperacao.SUCESSO,
                                  Resultado = _ValidarCFOPCombustivel(input.CodigoCFO, dbContext) &&
                                              _ValidarProdutoCodigoANP(input.CodigoProduto, dbContext),
                                  Erro = null
                              };

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception from either query, such as a database failure, is turned into the
                // shared error result instead of propagating.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        private static bool _ValidarCFOPCombustivel(string codigoCFO, EnterpriseDBContext dbContext)
        {
            bool existeCFOPCombustivel = false;

            // Null, empty or whitespace codes skip the query and yield false.
            if (!IsNullOrWhiteSpace(codigoCFO))
            {
                // Needs an exact code match with that fixed classification value. One or more
                // matching rows give true.
                existeCFOPCombustivel = dbContext.CadastrosCFOP.Where(p => p.CodigoCFOP == codigoCFO && p.Classificacao == 36847).Any();
            }

            return existeCFOPCombustivel;
        }

        private static bool _ValidarProdutoCodigoANP(string codigoProduto, EnterpriseDBContext dbContext)
        {
            bool existeProdutoCodigoANP = false;

            if (!IsNullOrWhiteSpace(codigoProduto))
            {
                // This is an inner join, so the result is false if the product has no complement
                // row or its CodigoANP has no matching CodigosANP entry.
                existeProdutoCodigoANP = dbContext.ProdutosComplemento.Join
                (
                    dbContext.CodigosANP,
                    a => a.CodigoANP,
                    b => b.Codigo,
                    (a, b) => new {ProdutosComplemento = a, CodigosANP = b}
                )
                .Where(p => p.ProdutosComplemento.CodigoProduto == codigoProduto)
                .Any();
            }

            return existeProdutoCodigoANP;
        }

        public record Input
        {
            public string CodigoCFO { get; set; }

            public string CodigoProduto { get; set; }
        }
    }
}
