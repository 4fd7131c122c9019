/*
 * Lists the entry invoice items of one order that carry a zero-price cost rejection, keeping only
 * those whose net unit cost still works out to zero or less.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        /// <summary>
        /// Rejections must match type "E", the given order number, the given situation and the
        /// zero-price reason code, and are paired with invoice items on order number plus item.
        /// </summary>
        public List<OutputInconsistenciaItem> _AvaliarEntradaComPrecoZerado(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
        {
            // Net unit cost is (total + freight + insurance + included expenses + IPI - discount)
            // / quantity, and zero-quantity items are excluded; e.g. total 100, discount 100,
            // quantity 5 gives 0 / 5 = 0, so the item is kept. Distinct merges repeated item rows
            // from several matching rejections.
            var l = dbContext.RejeicoesCustoOnline
            .Join(dbContext.ItensNotasFiscaisEntradas,
                a => new { NumeroOrdem = a.NumeroOrdem.Value, a.Item },
                b => new { NumeroOrdem = b.NumeroOrdem, Item = b.Item },
                (a, b) => new { RejeicaoCustoOnline = a, ItemNotaFiscalEntrada = b }
            )
            .Where(p => p.RejeicaoCustoOnline.Tipo == "E")
            .Where(p => p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem)
            .Where(p => p.RejeicaoCustoOnline.Situacao == situacao)
            .Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaComPrecoZerado)
            .Where(p =>
                p.ItemNotaFiscalEntrada.Quantidade != 0 &&
                (p.ItemNotaFiscalEntrada.PrecoTotal +
                p.ItemNotaFiscalEntrada.Complemento.ValorFrete +
                p.ItemNotaFiscalEntrada.Complemento.ValorSeguro +
                p.ItemNotaFiscalEntrada.Complemento.ValorDespesasInclusas +
                p.ItemNotaFiscalEntrada.ValorIpi -
                p.ItemNotaFiscalEntrada.Complemento.ValorDesconto) /
                p.ItemNotaFiscalEntrada.Quantidade <= 0
            )
            .Select(p => new OutputInconsistenciaItem
            {
                Item = p.ItemNotaFiscalEntrada.Item,
                CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto,
                Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento.DescricaoLonga
            })
            .Distinct()
            .ToList();
            // The list is empty when no item qualifies.
            return l;
        }
    }
}
