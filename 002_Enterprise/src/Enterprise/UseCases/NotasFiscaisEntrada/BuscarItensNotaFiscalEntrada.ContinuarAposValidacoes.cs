/*
 * Builds one output row per item of an incoming invoice for stock checking. It loads the invoice
 * header and may stop early with an empty list. It then reads the items with their product data,
 * all recorded check rows, the operation type and the supplier. These are joined in memory: the
 * quantity comes from _CalcularQuantidade, and the checked quantity is a sum over matching check
 * rows. Every read uses AsNoTracking and nothing is written.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using static Enterprise.UseCases.NotasFiscaisEntrada.BuscarItensNotaFiscalEntrada;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public partial class BuscarItensNotaFiscalEntrada
{
    // Itens da nota fiscal de entrada com a quantidade na unidade do estoque, o que já foi conferido (ConferePedidoItem da nota)
    // e a divergência entre os dois; NotasConfirmadas restringe aos itens com estoque já atualizado e
    // IntegracaoComEstoque às notas que integram com o estoque.
    public ResultadoOperacao<List<Output>> _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // First throws InvalidOperationException when no invoice has this NumeroOrdem.
        var nota = dbContext.NotasFiscaisEntradas.AsNoTracking().First(n => n.NumeroOrdem == input.NumeroOrdem);

        // With IntegracaoComEstoque set, an invoice whose IntegracaoEstoque is null or does not
        // sort after "0" (for example "0" itself) gives a successful result with an empty list,
        // not a failure.
        if (input.IntegracaoComEstoque && !(nota.IntegracaoEstoque != null && nota.IntegracaoEstoque.CompareTo("0") > 0))
            return new ResultadoOperacao<List<Output>> { Resultado = new List<Output>(), Status = StatusOperacao.SUCESSO };

        // Stays an IQueryable, so the optional EstoqueAtualizado filter below becomes part of the
        // same SQL query.
        var queryItens = dbContext.ItensNotasFiscaisEntradas.AsNoTracking().Where(i => i.NumeroOrdem == input.NumeroOrdem);

        if (input.NotasConfirmadas)
            queryItens = queryItens.Where(i => i.EstoqueAtualizado == true);

        // Product and complement fields are read through navigations inside the projection, so
        // they come from the same query; rows are ordered by Item before materializing.
        var itens = queryItens
            .Select(i => new
            {
                i.Item,
                i.CodigoProduto,
                i.Quantidade,
                i.Unidade,
                i.Produto.DescricaoCurta,
                DescricaoLonga = i.Produto.Complemento.DescricaoLonga,
                i.Produto.Unidade2,
                i.Produto.Unidade3,
                i.Produto.FatorConversao,
                i.Produto.FatorConversao3,
                i.Produto.ConfereProduto
            })
            .OrderBy(i => i.Item)
            .ToList();

        // All check rows of the invoice are loaded in one query and matched to items in memory
        // below, so there is no query per item.
        var conferencias = dbContext.ConferePedidoItens.AsNoTracking()
            .Where(c => c.NumeroOrdem == input.NumeroOrdem)
            .Select(c => new { c.Item, c.CodigoProduto, c.QuantidadeConferida })
            .ToList();

        // FirstOrDefault means a missing operation type or supplier gives null CodigoTpo, NomeTpo
        // or Fornecedor instead of an error.
        var tpo = dbContext.TPOs.AsNoTracking()
            .Where(t => t.HierarquiaNumero == nota.TPO)
            .Select(t => new { t.Codigo, t.Nome })
            .FirstOrDefault();

        var fornecedor = dbContext.Pessoas.AsNoTracking()
            .Where(p => p.Oid == nota.OidFornecedor)
            .Select(p => p.Nome)
            .FirstOrDefault();

        var resultado = itens.Select(i =>
        {
            // Null units are passed as empty strings to the conversion.
            var quantidade = _CalcularQuantidade(i.Quantidade, i.Unidade ?? "", i.Unidade2 ?? "", i.Unidade3 ?? "", i.FatorConversao, i.FatorConversao3);
            // Item sem conferência gravada: conferida e divergência ficam nulas.
            var conferenciasDoItem = conferencias.Where(c => c.Item == i.Item && c.CodigoProduto == i.CodigoProduto).ToList();
            // A match needs both Item and CodigoProduto to be equal. Several check rows are added
            // up: checks of 4 and 6 give 10, and with a quantity of 12 the divergence is 12 - 10 =
            // 2.
            decimal? conferida = conferenciasDoItem.Any() ? conferenciasDoItem.Sum(c => c.QuantidadeConferida) : null;

            return new Output
            {
                CodigoProduto = i.CodigoProduto,
                DescricaoCurta = i.DescricaoCurta,
                DescricaoLonga = i.DescricaoLonga,
                QuantNotaFiscal = quantidade,
                QuantidadeConferida = conferida,
                QuantidadeDivergente = conferida == null ? null : quantidade - conferida,
                ConfereProduto = i.ConfereProduto,
                CodigoFilial = nota.CodigoFilial,
                NumeroNota = nota.NumeroNota,
                Serie = nota.Serie,
                Tpo = nota.TPO,
                CodigoTpo = tpo?.Codigo,
                NomeTpo = tpo?.Nome,
                FornecedorOid = nota.OidFornecedor,
                Fornecedor = fornecedor
            };
        }).ToList();

        // Success is returned even when the filters leave no items.
        return new ResultadoOperacao<List<Output>> { Resultado = resultado, Status = StatusOperacao.SUCESSO };
    }
}
