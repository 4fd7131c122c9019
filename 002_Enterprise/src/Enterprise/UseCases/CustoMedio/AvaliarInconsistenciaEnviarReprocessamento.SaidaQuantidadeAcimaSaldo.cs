/*
 * Lists the exit-invoice items of one order that were rejected for an exit quantity above stock
 * balance and that still exceed the current balance of their branch and product. The query runs on
 * the caller's context and materialises its result at once.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Confluent.Kafka;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace Enterprise.UseCases.CustoMedio;

public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
{
    /// <summary>
    /// Only rows whose rejection has type "S", the given order and situation, and this reason code
    /// are considered.
    /// </summary>
    public List<OutputInconsistenciaItem> _AvaliarSaidaQuantidadeAcimaSaldo(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
    {
        // The second join matches the invoice item's branch and product to stock. An item leaving
        // 10 units against a balance of 7 is kept, while 7 against 7 is dropped. Distinct
        // collapses rows with the same item, product and description.
        var result = dbContext.RejeicoesCustoOnline
            .Join(dbContext.ItensNotasFiscaisSaidas, a => new { NumeroOrdem = a.NumeroOrdem.Value, Item = a.Item }, b => new { NumeroOrdem = b.NumeroOrdem, Item = b.Item }, (a, b) => new { RejeicaoCustoOnline = a, ItemNotaFiscalSaida = b})
            .Join(dbContext.ItensFiliaisEstoque, a => new { CodigoFilial = a.ItemNotaFiscalSaida.CodigoFilial, CodigoProduto = a.ItemNotaFiscalSaida.CodigoProduto}, b => new { CodigoFilial = b.CodigoFilial, CodigoProduto = b.CodigoProduto}, (a, b) => new { RejeicaoCustoOnline = a.RejeicaoCustoOnline, ItemNotaFiscalSaida = a.ItemNotaFiscalSaida, ItemFilialEstoque = b})
            .Where(p => p.RejeicaoCustoOnline.Tipo == "S").Where(p => p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem).Where(p => p.RejeicaoCustoOnline.Situacao == situacao).Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.SaidaQuantidadeAcimaSaldo)
            .Where(p => p.ItemNotaFiscalSaida.Quantidade > p.ItemFilialEstoque.SaldoEstoque)
            .Select(p => new OutputInconsistenciaItem
            {
                Item = p.ItemNotaFiscalSaida.Item,
                CodigoProduto = p.ItemNotaFiscalSaida.CodigoProduto,
                Descricao = p.ItemNotaFiscalSaida.Produto.Complemento.DescricaoLonga
            }).Distinct().ToList();
        // Returns an empty list when nothing matches.
        return result;
    }
}
