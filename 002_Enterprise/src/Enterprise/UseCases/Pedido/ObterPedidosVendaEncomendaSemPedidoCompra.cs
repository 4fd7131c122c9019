/*
 * Lists sale-order items flagged as made-to-order (Encomenda above zero) on orders whose
 * SituacaoVenda is "2" and which have no link in RelacionaPedidosCompraOrcamentos, optionally
 * narrowed to one product code. Executar first validates the input, then builds and runs the query
 * and wraps the list in a success result. A failed validation returns a Falha result carrying
 * error E000A, and any exception thrown along the way becomes a result through
 * ObterResultadoOperacaoParaExcecao instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Pedido
{
    public class ObterPedidosVendaEncomendaSemPedidoCompra : IObterPedidosVendaEncomendaSemPedidoCompra
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                ErroSistema erroSistema;

                // erroSistema is non-null only when this returns false, so it is read only on that
                // branch.
                if (!_ExecutarValidacoes(input, out erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                // Database errors raised while the query runs are caught below, not passed on.
                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The only rule is that input is not null; its message fills the %mensagem placeholder
            // of the E000A text.
            var resultadoValidacoes = new PipelineValidacoes<Input>(input)
                                        .Adicionar(p => p != null, "Dados de entrada inválidos.")
                                        .Executar();

            if (!resultadoValidacoes.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro()
                                        .Executar("E000A",
                                                    new Dictionary<string, string>
                                                    {
                                                        ["%mensagem"] = resultadoValidacoes.Mensagem
                                                    })
                };

                return false;
            }

            // An out parameter must be assigned on every path, so success sets it to null.
            erroSistema = null;

            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // The Any call stays inside the query as a subquery and removes each item whose
            // NumeroItem appears as ItemVenda in the relation table.
            var query = dbContext.ItensPedidos.Where(p => p.Pedido.SituacaoVenda == "2" && p.Complemento.Encomenda > 0 && 
                    !dbContext.RelacionaPedidosCompraOrcamentos.Any(q => q.ItemVenda == p.NumeroItem));

            // A null, empty or whitespace code such as "  " applies no product filter, so items of
            // every product are returned.
            if (!string.IsNullOrWhiteSpace(input.CodigoProduto))
            {
                query = query.Where(p => p.CodigoProduto == input.CodigoProduto);
            }

            // Sorting by NumeroPedido keeps all items of one order together, but it does not fix
            // their order within that group, and ToList runs the query here.
            var listaItens = query.Select(p => new OutputItem
                                      {
                                            NumeroPedido = p.NumeroPedido,
                                            Cliente = p.Pedido.RazaoCliente.TrimEnd(),
                                            DataPedido = p.Pedido.DataPedido,
                                            CodigoFilial = p.CodigoFilial,
                                            CodigoFilialRetirada = p.CodigoFilialRetirada,
                                            CodigoProduto = p.CodigoProduto,
                                            Quantidade = p.Quantidade,
                                            DataPrevisaoEntrega = p.DataPrevisaoEntrega,
                                            Vendedor = p.Pedido.Vendedor.Nome.TrimEnd()
                                      }).OrderBy(p => p.NumeroPedido).ToList();

            return new Output
            {
                Pedidos = listaItens
            };
        }

        public record Input
        {
            public string CodigoProduto { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// Holds one entry per matching item, so an order with several such items appears once
            /// for each.
            /// </summary>
            public List<OutputItem> Pedidos { get; set; }
        }

        public record OutputItem
        {
            public int NumeroPedido { get; set; }
            public string Cliente { get; set; }
            public DateTime? DataPedido { get; set; }
            public string CodigoFilial { get; set; }
            public string CodigoFilialRetirada { get; set; }
            public string CodigoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public DateTime? DataPrevisaoEntrega { get; set; }
            public string Vendedor { get; set; }
        }
    }
}
