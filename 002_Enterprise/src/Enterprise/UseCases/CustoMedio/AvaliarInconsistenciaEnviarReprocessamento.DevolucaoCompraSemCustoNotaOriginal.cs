/*
 * Lists outbound invoice items whose cost rejection, for the given order, situation and
 * return-without-original-cost reason, points at an inbound item without a positive updated
 * average cost. One query walks from rejection to outbound item to the inbound item it returns,
 * and ToList runs it when the method is called.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;
using Enterprise.DB;

namespace Enterprise.UseCases.CustoMedio;

public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
{
    /// <summary>
    /// Uses the caller's context. Each result carries the outbound item number and product code,
    /// plus the long description of the inbound item's product.
    /// </summary>
    public List<OutputInconsistenciaItem> _AvaliarDevolucaoCompraSemCustoNotaOriginal(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
    {
        // The second join matches on the outbound item's return order and return item, pairing
        // each rejection with the returned inbound item. A null updated cost counts like zero or
        // negative, and Distinct collapses rows with identical item, code and description.
        var intConsulta = dbContext.RejeicoesCustoOnline.Join(
            dbContext.ItensNotasFiscaisSaidas,
            a => new
            {
                NumeroOrdem = a.NumeroOrdem.Value,
                Item = a.Item,
            },
            b => new
            {
                NumeroOrdem = b.NumeroOrdem,
                Item = b.Item,
            },
            (a, b) => new
            {
                RejeicaoCustoOnline = a,
                ItemNotaFiscalSaida = b,
            }).Join(
            dbContext.ItensNotasFiscaisEntradas,
            a => new
            {
                NumeroOrdem = a.ItemNotaFiscalSaida.NumeroOrdemDevolucao,
                Item = a.ItemNotaFiscalSaida.ItemDevolucao,
            },
            b => new
            {
                NumeroOrdem = b.NumeroOrdem,
                Item = b.Item,
            },
            (a, b) => new
            {
                RejeicaoCustoOnline = a.RejeicaoCustoOnline,
                ItemNotaFiscalSaida = a.ItemNotaFiscalSaida,
                ItemNotaFiscalEntrada = b
            }).Where(p => p.RejeicaoCustoOnline.Tipo == "S" &&
                          p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem &&
                          p.RejeicaoCustoOnline.Situacao == situacao &&
                          p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.DevolucaoCompraSemCustoNotaOriginal &&
                          p.ItemNotaFiscalSaida.NumeroOrdemDevolucao > 7 &&
                          (p.ItemNotaFiscalEntrada.Complemento.ValorCustoMedioAtualizado == default(decimal?) || p.ItemNotaFiscalEntrada.Complemento.ValorCustoMedioAtualizado <= (decimal?)0)
            ).Select(p => new OutputInconsistenciaItem
            {
                Item = p.ItemNotaFiscalSaida.Item,
                CodigoProduto = p.ItemNotaFiscalSaida.CodigoProduto,
                Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento.DescricaoLonga,
            }).Distinct().ToList();

        // An empty list means no rejection matched this order and situation.
        return intConsulta;
    }
}
