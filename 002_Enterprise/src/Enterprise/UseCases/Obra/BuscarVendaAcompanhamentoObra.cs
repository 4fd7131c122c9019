/*
 * Builds the list of confirmed sales orders for an obra-tracking report from the user's filters.
 * Executar replaces null filters with defaults, runs _ExecutarValidacoes, and calls _ObterNoBanco
 * only when every rule passes. _ObterNoBanco filters orders in the database and then loads each
 * order's linked Obra to filter by obra status. It then builds one output row per order: the
 * synthetic model fills order-level totals, and the analytic model lists items with freight, other
 * expenses and financial surcharge apportioned by item value. Both methods share the caller's
 * dbContext, and failures come back as a ResultadoOperacao with an error status instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Parametro;
using Enterprise.DB;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.Obra
{
    using Enterprise.Models;

    public class BuscarVendaAcompanhamentoObra
    {
        /// <summary>
        /// A failed validation returns status ERRO with a null Resultado and error code E000A. The
        /// pipeline's message is substituted for %mensagem in that error text. Exceptions anywhere,
        /// including inside the validation rules' database lookups, are converted by the catch
        /// below.
        /// </summary>
        public ResultadoOperacao<List<BuscarVendaAcompanhamentoObraOutput>> Executar(BuscarVendaAcompanhamentoObraInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                filtros = filtros ?? new BuscarVendaAcompanhamentoObraInput();

                ResultadoValidacao<BuscarVendaAcompanhamentoObraInput> validacao = _ExecutarValidacoes(filtros, dbContext);

                return validacao.DadosValidos
                    ? _ObterNoBanco(filtros, dbContext)
                    : new ResultadoOperacao<List<BuscarVendaAcompanhamentoObraOutput>>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", validacao.Mensagem },
                            })
                        }
                    };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<BuscarVendaAcompanhamentoObraOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// new DateTime() is DateTime.MinValue, so the period rule only checks that both dates were
        /// set. Equal start and end dates pass the ordering rule because it uses &lt;=. Situacao
        /// and Modelo must match one of the listed constants exactly.
        /// </summary>
        public ResultadoValidacao<BuscarVendaAcompanhamentoObraInput> _ExecutarValidacoes(BuscarVendaAcompanhamentoObraInput input, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<BuscarVendaAcompanhamentoObraInput>(input)
            .Adicionar(
                (_) => input.Filiais != null && input.Filiais.Count > 0,
                "Erro Validação => É obrigatório informar pelo menos uma filial."
            )
            .Adicionar(
                (_) => input.DataInicial > new DateTime() && input.DataFinal > new DateTime(),
                "Erro Validação => É obrigatório informar período."
            )
            .Adicionar(
                (_) => input.DataInicial <= input.DataFinal,
                "Erro Validação => Data final deve ser maior que data inicial."
            )
            .Adicionar(
                (_) => input.Situacao == ConstantesBuscarVEndaAcompanhamentoObra.Situacao.TODOS || input.Situacao == ConstantesBuscarVEndaAcompanhamentoObra.Situacao.SOMENTE_VENDA_SEM_OBRA_VINCULADA || input.Situacao == ConstantesBuscarVEndaAcompanhamentoObra.Situacao.SOMENTE_VENDA_COM_OBRA_VINCULADA,
                "Erro Validação => É obrigatório informar Situação."
            )
            .Adicionar(
                (_) => input.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO || input.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.ANALITICO,
                "Erro Validação => É obrigatório informar Modelo."
            );

            // One rule is added per requested status id, so an input with three ids adds three
            // rules. Each rule queries StatusObras inside its lambda. SingleOrDefault throws if
            // more than one row shares the id.
            input.StatusObra?.ForEach((int? faseObraId) =>
            {
                pipeline.Adicionar(
                    (_) =>
                    {
                        var fase = dbContext.StatusObras.Where(x => x.Id == faseObraId).SingleOrDefault();
                        return fase != null;
                    },
                    (_) => $"Status de obra com o id [{faseObraId}] não existe."
                );
            });

            return pipeline.Executar();
        }

        public ResultadoOperacao<List<BuscarVendaAcompanhamentoObraOutput>> _ObterNoBanco(BuscarVendaAcompanhamentoObraInput filtros, EnterpriseDBContext dbContext)
        {
            // The user's data is read through this wrapper with the same (OidUsuario, dbContext)
            // tuple for every item of every order, because RateioFrete needs the user's OidFilial
            // to look up a parameter.
            var _ObterDadosUsuario = new MemoizeOneArgument<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>((input) =>
            {
                var result = new ObterDadosUsuario().Executar(input.OidUsuario, input.dbContext);
                return result;
            })
            .Memoize();

            // An item takes part in freight apportionment when TipoEntrega is "F", or when it is
            // "E" and the filial parameter PERMITE_FRETE_NA_VENDA_PARA_EXPEDICAO is "S". Its share
            // is freight times its value over the total value of qualifying items. For example,
            // with freight 30, two "F" items worth 100 and 200, and an "E" item worth 50 under a
            // parameter of "N", the 100 item gets 30*100/300 = 10 and the "E" item gets 0.
            Func<decimal, ItemPedido, List<ItemPedido>, decimal> RateioFrete = (decimal FreteOrcamento, ItemPedido item, List<ItemPedido> itens) =>
            {
                var obterParametroInput = new ObterParametroInput
                {
                    NomeInterno = "PERMITE_FRETE_NA_VENDA_PARA_EXPEDICAO",
                    OidItem = _ObterDadosUsuario((filtros.OidUsuario, dbContext)).Resultado.OidFilial
                };

                var parametro = new ObterParametros().Executar(obterParametroInput, dbContext, true);

                bool IntencaoDeEnviarOuRetirar = item.TipoEntrega == "F" || (parametro.Resultado.Valor == "S" && item.TipoEntrega == "E");
                decimal TotalItens = IntencaoDeEnviarOuRetirar ?
                    itens.Where(i => i.TipoEntrega == "F" || (parametro.Resultado.Valor == "S" && i.TipoEntrega == "E")).Sum(i => i.Preco.Value * i.Quantidade) :
                    decimal.Zero;

                return TotalItens == decimal.Zero ? decimal.Zero : FreteOrcamento * (item.Preco.Value * item.Quantidade) / TotalItens;
            };

            // Only items whose Complemento.RateioOutrasDespesas is 1 share other expenses, in
            // proportion to their value. For example, with expenses 20 and flagged items worth 150
            // and 50, the 150 item gets 15. An unflagged item, or a zero total, yields 0, which
            // also avoids dividing by zero.
            Func<decimal, ItemPedido, List<ItemPedido>, decimal> RateioDespesas = (decimal OutrasDespesasInclusas, ItemPedido item, List<ItemPedido> itens) =>
            {
                var TotalGeral = item.Complemento.RateioOutrasDespesas == 1 ?
                    itens.Where(i => i.Complemento.RateioOutrasDespesas == 1).Sum(i => i.Preco.Value * i.Quantidade) :
                    decimal.Zero;

                return TotalGeral == decimal.Zero ? decimal.Zero : OutrasDespesasInclusas * (item.Preco.Value * item.Quantidade) / TotalGeral;
            };

            // The financial surcharge is spread over all items by value. For example, a surcharge
            // of 10 on items worth 40 and 60 gives 4 and 6.
            Func<decimal, ItemPedido, List<ItemPedido>, decimal> RateioAcrescimos = (decimal AcrescimoFinanceiro, ItemPedido item, List<ItemPedido> itens) =>
            {
                var TotalGeral = itens.Sum(i => i.Preco.Value * i.Quantidade);

                return TotalGeral == decimal.Zero ? decimal.Zero : AcrescimoFinanceiro * (item.Preco.Value * item.Quantidade) / TotalGeral;
            };

            // This is called twice per item in the analytic output, for Despesas and for
            // PrecoTotal. Each call repeats the parameter lookup inside RateioFrete.
            Func<ItemPedido, Pedido, decimal> CalculoDespesasPorItemComRateio = (item, pedido) =>
            {
                return
                    item.ValorIPI
                    + item.Complemento.ValorSubstituicaoTributaria
                    + RateioFrete(pedido.FreteOrcamento, item, pedido.ItensPedido)
                    + RateioDespesas(pedido.OutrasDespesasInclusas, item, pedido.ItensPedido)
                    + RateioAcrescimos(pedido.ComplementoPedidoVenda.AcrescimoFinanceiro, item, pedido.ItensPedido);
            };

            // The log is written only when the query or row building throws.
            Log log = new("BuscarVendaAcompanhamentoObra", null, false, false);

            filtros = filtros ?? new BuscarVendaAcompanhamentoObraInput();

            List<BuscarVendaAcompanhamentoObraOutput> result = new();

            try
            {
                IQueryable<Pedido> query = null;
                // Eager loading pulls in the vendor, sales complement, items with their
                // complement, and each item's product with its complement. The projection below
                // reads all of these after the query has been materialized.
                query = dbContext.Pedidos
                        .Select(p => p)
                        .Include(p => p.Vendedor)
                        .Include(p => p.ComplementoPedidoVenda)
                        .Include(p => p.ItensPedido)
                            .ThenInclude(i => i.Complemento)
                        .Include(p => p.ItensPedido)
                            .ThenInclude(i => i.Produto)
                                .ThenInclude(p => p.Complemento);

                query = query.Where(p => p.SituacaoVenda == "2");
                query = query.Where(p => filtros.Filiais.Contains(p.Filial));
                // Adding one day minus one second makes a final date at midnight cover the whole
                // day, up to 23:59:59.
                query = query.Where(p => (filtros.DataInicial <= p.DataPedido) && p.DataPedido <= filtros.DataFinal.AddDays(1).AddSeconds(-1));
                // The vendor and client filters apply only when their lists are non-empty, so a
                // null or empty list means no restriction.
                query = filtros.Vendedores?.Count > 0 ? query.Where(p => filtros.Vendedores.Contains(p.CodigoVendedor)) : query;
                query = filtros.Clientes?.Count > 0 ? query.Where(p => filtros.Clientes.Contains(p.ClienteOid)) : query;
                query = query.Where(p => filtros.Situacao == ConstantesBuscarVEndaAcompanhamentoObra.Situacao.TODOS ? true : filtros.Situacao == ConstantesBuscarVEndaAcompanhamentoObra.Situacao.SOMENTE_VENDA_COM_OBRA_VINCULADA ? p.ComplementoPedidoVenda.IdObra > 0 : (p.ComplementoPedidoVenda.IdObra ?? 0) == 0);

                // Orders are materialized first, then each order runs its own query for its Obra
                // and the Obra's status relationships.
                query.ToList().ForEach(p =>
                {
                    // An order without IdObra matches no Obra, so obra is null and the output's
                    // Obra name is null.
                    Models.Obra obra = dbContext.Obras.Where(o => o.Id == p.ComplementoPedidoVenda.IdObra).Include(o => o.RelacionamentoObrasStatus).SingleOrDefault();
                    bool containsStatusObra = false;
                    try
                    {
                        // If obra is null, the lookup throws and the empty catch leaves
                        // containsStatusObra false. Such an order is then kept only when no status
                        // filter was given.
                        containsStatusObra = obra.RelacionamentoObrasStatus.Where((r) => filtros.StatusObra.Contains(r.StatusId)).ToList().Count > 0;
                    }
                    catch { }

                    if (containsStatusObra || filtros.StatusObra.Count == 0)
                    {
                        // In the synthetic model, gross total is the sum of quantity times price,
                        // and discount is the per-item accumulated discounts plus general
                        // discounts. Expenses are freight plus other expenses plus IPI plus ST
                        // plus the surcharge, and Itens is empty. In the analytic model the totals
                        // are formatted zeros and Itens is filled. Each item's discount shows the
                        // accumulated discount when it is positive and otherwise the general
                        // discount. PrecoTotal subtracts only the general discount before adding
                        // the apportioned expenses.
                        result.Add(new BuscarVendaAcompanhamentoObraOutput
                        {
                            Filial = p.Filial,
                            Data = p.DataPedido,
                            NumeroPedido = p.NumeroPedido,
                            Vendedor = p.Vendedor.Nome,
                            Cliente = p.RazaoCliente,
                            IdObra = p.ComplementoPedidoVenda.IdObra ?? 0,
                            Obra = obra?.Apelido,
                            TotalPedido = FormatarMonetario._(p.TotalPedido, 2),
                            TotalPedidoDecimal = p.TotalPedido,
                            TotalBruto = filtros.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO ? FormatarMonetario._(p.ItensPedido.Sum(i => i.Quantidade * i.Preco.Value), 2) : FormatarMonetario._(decimal.Zero, 2),
                            TotalDesconto = filtros.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO ? FormatarMonetario._(p.ItensPedido.Sum(i => i.DescontoAcumuladoPorItem) + p.ItensPedido.Sum(i => i.Complemento.DescontoGeral), 2) : FormatarMonetario._(decimal.Zero, 2),
                            TotalDespesas = filtros.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO ? FormatarMonetario._(p.FreteOrcamento + p.OutrasDespesasInclusas + p.ItensPedido.Sum(i => i.ValorIPI) + p.ItensPedido.Sum(i => i.Complemento.ValorSubstituicaoTributaria) + p.ComplementoPedidoVenda.AcrescimoFinanceiro, 2) : FormatarMonetario._(decimal.Zero, 2),
                            Itens = filtros.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.ANALITICO ?
                                p.ItensPedido.Select(i =>
                                    new ItemBuscarVendaAcompanhamentoObraOutput
                                    {
                                        Item = i.NumeroItem,
                                        CodigoProduto = i.CodigoProduto,
                                        Produto = !string.IsNullOrWhiteSpace(i.Produto.Complemento.DescricaoLonga) ? i.Produto.Complemento.DescricaoLonga : i.Produto.DescricaoCurta,
                                        Quantidade = i.Quantidade,
                                        PrecoTabela = FormatarMonetario._(i.PrecoTabela, 2),
                                        PrecoVenda = FormatarMonetario._(i.Preco.Value, 2),
                                        Despesas = FormatarMonetario._(CalculoDespesasPorItemComRateio(i, p), 2),
                                        Desconto = FormatarMonetario._(i.DescontoAcumuladoPorItem > decimal.Zero ? i.DescontoAcumuladoPorItem : i.Complemento.DescontoGeral, 2),
                                        PrecoTotal = FormatarMonetario._((i.Quantidade * i.Preco.Value - i.Complemento.DescontoGeral) + CalculoDespesasPorItemComRateio(i, p), 2)
                                    }
                                ).ToList() :
                                new List<ItemBuscarVendaAcompanhamentoObraOutput>()
                        });
                    }

                });
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged before the exception becomes an error
                // result.
                log.Debug($"Erro: {ex.Message} | {ex.StackTrace}");
                return ObterResultadoOperacaoParaExcecao<List<BuscarVendaAcompanhamentoObraOutput>>.Obter(ex);
            }

            // Success can carry an empty list when no order matches.
            return new ResultadoOperacao<List<BuscarVendaAcompanhamentoObraOutput>>()
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = result
            };
        }
    }
}
