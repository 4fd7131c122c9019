/*
 * Marks an order and a load as in use for conference on the collector, inside one database
 * transaction. Executar opens the transaction and runs the validation pipeline. Only when every
 * rule passes does _ContinuarAposValidacoes take the order's pending billed items for that load.
 * For each item it sets situation "C" on the no-lot conference row, on each lot conference row and
 * on the billed item itself, then writes an order history entry. The item and order lookups are
 * wrapped with Memoize, and both the validations and the processing step call these same wrapped
 * functions.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Coletor.Contratos;
using Enterprise.Validacoes;
using System.Text;
using static Enterprise.Utils.Constantes;
using Enterprise.UseCases.Coletor;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Coletor
{
    using Carga = Enterprise.Models.Carga;
    using Pedido = Enterprise.Models.Pedido;
    public class SinalizarOrcamentoEmUsoNoColetor
    {
        /// <summary>
        /// Looks up the load by its list number; SingleOrDefault gives null when none matches and
        /// throws when more than one does. The entity goes through DisposeEntity before it is
        /// returned.
        /// </summary>
        public Carga _ObterCarga(int numeroCarga, EnterpriseDBContext dbContext)
        {
            var carga = dbContext.Cargas.Where(x => x.NumeroLista == numeroCarga).SingleOrDefault();
            dbContext.DisposeEntity(carga);

            return carga;
        }

        /// <summary>
        /// Billed items of one order within one load that are still pending, meaning both the
        /// cancellation date and the billing date are null. The key tuple includes the context
        /// instance.
        /// </summary>
        private Func<(int, int, EnterpriseDBContext), List<ItemFaturado>> _ObterItensFaturadosPedidoCarga = new MemoizeOneArgument<(int, int, EnterpriseDBContext), List<ItemFaturado>>(input => {

                var itensFaturados = input.Item3.ItensFaturados
                                                    .Where(i => i.NumeroPedido == input.Item1)
                                                    .Where(i => i.NumeroCarga == input.Item2)
                                                    .Where(i => i.DataCancelamento == null && i.DataFaturamento == null)
                                                    .ToList();

                return itensFaturados;

        }).Memoize();
        /// <summary>
        /// Order lookup by number, returning null when the order does not exist; the entity goes
        /// through DisposeEntity before it is returned.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), Pedido>(
            (input) => 
            {
                var pedido = input.Item2.Pedidos.Where(x => x.NumeroPedido == input.Item1).SingleOrDefault();
                input.Item2.DisposeEntity(pedido);
                return pedido;
            }).Memoize();

        /// <summary>
        /// Complement rows come from the raw query built by _ObterSql and are read untracked, with
        /// duplicate rows removed by Distinct.
        /// </summary>
        public List<ItemPedidoComplemento> _ObterComplementoItensPedido(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext)
        {
            FormattableString sql = _ObterSql(numeroPedido, numeroCarga);

            var complementoItensPedido =
                                         dbContext.ItensPedidosComplemento.FromSql(sql).AsNoTracking().Distinct()
                                        .ToList();

            return complementoItensPedido;
        }

        /// <summary>
        /// Returns every no-lot conference row of the order, whatever its branch or load.
        /// </summary>
        public List<ConfereSaidaSemLote> _ObterItensConfereSemLote(int numeroPedido, EnterpriseDBContext dbContext)
        {
            var itensConferidosSemLote = dbContext.ConferenciasItensSemLote
                                        .Where(i => i.NumeroPedido == numeroPedido)
                                        .ToList();

            return itensConferidosSemLote;
        }
        
        /// <summary>
        /// Rules in order: both numbers are positive; the order exists; the order has at least one
        /// pending billed item in the load; none of those items and not the order itself has a
        /// non-blank maintenance situation; at least one complement item awaits or is partially in
        /// conference; and no no-lot conference row of the order is already "C". Since this use
        /// case writes "C" on those same fields, a second call for the same order and load fails
        /// the "in use by another user" checks.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext)
        {
            var validacoes = new PipelineValidacoes<int>(numeroPedido)
                                   .Adicionar((int _) => numeroPedido > 0, "O número do pedido deve ser maior que 0.")
                                   .Adicionar((int _) => numeroCarga > 0, "O número da carga deve ser maior que 0.")
                                   .Adicionar((int _) => _ObterPedido((numeroPedido, dbContext)) != null, _ => $"Pedido [{numeroPedido}] não encontrado.")
                                   .Adicionar((int _) => _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext)).Count > 0, _ => $"Carga [{numeroCarga}] não encontrada para o pedido [{numeroPedido}].")
                                   .Adicionar((int _) => _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext)).All(i => i.SituacaoManutencao.Trim() == ""), _ => $"Carga [{numeroCarga}]/Pedido [{numeroPedido}] em uso por outro usuário.")
                                   .Adicionar((int _) => _ObterPedido((numeroPedido, dbContext)).SituacaoManutencao.Trim() == "", _ => $"Carga [{numeroCarga}]/Pedido [{numeroPedido}] em uso por outro usuário.")
                                   .Adicionar((int _) => _ObterComplementoItensPedido(numeroPedido, numeroCarga, dbContext).Any(i => i.SituacaoConferencia.Trim() == SituacaoConferenciaItem.AGUARDANDO_CONFERENCIA || i.SituacaoConferencia.Trim() == SituacaoConferenciaItem.PARCIALMENTE_CONFERIDO), _ => $"Não existem itens aguardando conferência/parcialmente conferido para o pedido [{numeroPedido}] e carga [{numeroCarga}].")
                                   .Adicionar((int _) => _ObterItensConfereSemLote(numeroPedido, dbContext).All(i => i.Situacao != "C"), _ => $"Carga [{numeroCarga}] e pedido [{numeroPedido}] em uso para conferência por outro usuário.");

            var resultados = validacoes.Executar();

            return resultados;
        }

        /// <summary>
        /// The transaction begins before validation, so the checks read the same state the writes
        /// then change. A failed validation returns error code E000A, with %mensagem in the message
        /// template replaced by the pipeline's message.
        /// </summary>
        public ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput> Executar(int numeroPedido, int numeroCarga, int oidUsuario, string nomeUsuario, string enderecoIpApiEnterprise, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(numeroPedido, numeroCarga, dbContext);

                ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput> resultadoOperacao =
                    (resultadoValidacao.DadosValidos) ?
                        _ContinuarAposValidacoes(numeroPedido, numeroCarga, dbContext, oidUsuario, nomeUsuario, enderecoIpApiEnterprise)
                    :
                        new ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A",
                                    new Dictionary<string, string>
                                    {
                                            { "%mensagem", resultadoValidacao.Mensagem }
                                    })
                            }
                        };
                // Commit also runs on the validation-failure branch, where nothing has been
                // written.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception, including the one raised when the history write fails, undoes
                // every mark made for this call.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<SinalizarOrcamentoEmUsoNoColetorOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The branch used is the pickup branch when it is not blank, otherwise the item's own
        /// branch. An existing row matching branch, order, product and item number is reused;
        /// otherwise a new row with zero conferred quantity is built. SingleOrDefault throws if
        /// more than one row matches.
        /// </summary>
        public void _SinalizarConferenciaItemSemLote(int numeroCarga, ItemPedido itemPedido, ItemFaturado itemFaturado, EnterpriseDBContext dbContext)
        {
            ConfereSaidaSemLote conferidoSemLote =
                    dbContext.ConferenciasItensSemLote.Where(x => (string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada) ? x.CodigoFilial == itemPedido.CodigoFilial : x.CodigoFilial == itemPedido.CodigoFilialRetirada) &&
                                                                    x.NumeroPedido == itemFaturado.NumeroPedido &&
                                                                    x.CodigoProduto == itemFaturado.CodigoProduto &&
                                                                    x.NumeroItem == itemFaturado.Item)
                                                      .SingleOrDefault() ??
                    new ConfereSaidaSemLote
                    {
                        CodigoFilial = string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada) ? itemPedido.CodigoFilial : itemPedido.CodigoFilialRetirada,
                        NumeroPedido = itemPedido.NumeroPedido,
                        CodigoProduto = itemPedido.CodigoProduto,
                        NumeroItem = itemPedido.NumeroItem,
                        QuantidadeConferida = default(decimal),
                        Carga = numeroCarga
                    };

            // The load is set again so that a reused row points at the current load.
            conferidoSemLote.Carga = numeroCarga;
            conferidoSemLote.Situacao = "C";

            dbContext.SaveOrUpdateEntity(conferidoSemLote);
        }

        /// <summary>
        /// Handles each lot reservation of the item in the chosen branch. The conference row is
        /// matched by item number and internal lot only, not by branch. For example, item 7 with
        /// three reservations adds 7 three times to NumeroItensComLoteAfetados, and an item with no
        /// reservations adds nothing.
        /// </summary>
        public void _SinalizarConferenciaItemComLote(int numeroCarga, ItemPedido itemPedido, ItemFaturado itemFaturado, SinalizarOrcamentoEmUsoNoColetorOutput resultado, EnterpriseDBContext dbContext)
        {
            var reservasLotes = dbContext.ReservasLotesProdutos.Where(x => (string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada) ? x.CodigoFilial == itemPedido.CodigoFilial : x.CodigoFilial == itemPedido.CodigoFilialRetirada) &&
                                                                                                            x.NumeroPedido == itemFaturado.NumeroPedido &&
                                                                                                            x.CodigoProduto == itemFaturado.CodigoProduto &&
                                                                                                            x.Item == itemFaturado.Item)
                                                               .ToList();

            reservasLotes.ForEach(reserva =>
            {
                var conferidoComLote =
                    dbContext.ConferenciasItensComLote.Where(x => x.NumeroItem == reserva.Item && x.LoteInterno == reserva.LoteInterno)
                                                      .SingleOrDefault()
                    ??
                    new ConfereSaidaComLote
                    {
                        NumeroItem = itemPedido.NumeroItem,
                        LoteInterno = reserva.LoteInterno,
                        NumeroCarga = numeroCarga,
                        QuantidadeConferido = default(decimal),
                        Filial = string.IsNullOrWhiteSpace(itemPedido.CodigoFilialRetirada) ? itemPedido.CodigoFilial : itemPedido.CodigoFilialRetirada
                    };

                // The item number is added on every pass through the reservations, so the list can
                // hold repeats.
                resultado.NumeroItensComLoteAfetados.Add(itemFaturado.Item);
                conferidoComLote.Situacao = "C";
                conferidoComLote.NumeroCarga = numeroCarga;

                dbContext.SaveOrUpdateEntity(conferidoComLote);
            });
        }

        /// <summary>
        /// Puts the billed item in maintenance situation "C" and records the user name, the API
        /// address passed in as the station, a fixed program label and the database clock time.
        /// </summary>
        public void _SinalizarConferenciaItensFaturados(ItemFaturado itemFaturado, SinalizarOrcamentoEmUsoNoColetorOutput resultado, EnterpriseDBContext dbContext, int oidUsuario, string nomeUsuario, string enderecoIpApiEnterprise)
        {
            resultado.NumeroItensAfetados.Add(itemFaturado.Item);
            itemFaturado.SituacaoManutencao = "C";
            itemFaturado.UsuarioAlterouSitucaoManutencao = nomeUsuario;
            itemFaturado.EstacaoAlterouSitucaoManutencao = enderecoIpApiEnterprise;
            itemFaturado.ProgramaAlterouSitucaoManutencao = "APP Conferência/Orçamento/Carga/EmUsoParaConferenciaNoColetor";
            // The timestamp comes from the database through ObterDataHoraBD, not from the
            // application server clock.
            itemFaturado.DataAlterouSitucaoManutencao = new ObterDataHoraBD().Executar(dbContext);

            dbContext.SaveOrUpdateEntity(itemFaturado);
        }

        /// <summary>
        /// Appends a history line to the order that names the load and the version taken from the
        /// VERSAO_ENTERPRISE setting.
        /// </summary>
        public void _gravarHistoricoPedido(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext, int oidUsuario)
        {
            var resultado = new HistoricoPedido.GerarHistoricoPedido().Executar(new HistoricoPedido.GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"Pedido em uso para conferência carga [{numeroCarga}] - APP Conferência - API Rest Enterprise | POST Orcamento/Carga/EmUsoParaConferenciaNoColetor  - versão {Env._("VERSAO_ENTERPRISE")}",
                OidUsuario = oidUsuario,
                DbContext = dbContext
            });

            // An error result is turned into an exception so that the catch in Executar rolls back
            // the whole transaction.
            if (resultado.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao gravar histórico pedido [{numeroPedido}]: {resultado.Erro.Mensagem}");
            }
        }

        /// <summary>
        /// Builds the output with empty lists and fills them while marking. Each pending billed
        /// item appears once in NumeroItensAfetados.
        /// </summary>
        public ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput> _ContinuarAposValidacoes(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext, int oidUsuario, string nomeUsuario, string enderecoIpApiEnterprise)
        {
            var resultado = new SinalizarOrcamentoEmUsoNoColetorOutput
            {
                NumeroPedido = numeroPedido,
                NumeroListaCarga = numeroCarga,
                NumeroItensAfetados = new List<int>(),
                NumeroItensComLoteAfetados = new List<int>()
            };

            // This is the same memoized call the validations used for this order, load and
            // context.
            var itensFaturados = _ObterItensFaturadosPedidoCarga((numeroPedido, numeroCarga, dbContext));

            itensFaturados.ForEach(item =>
            {
                // The order item is looked up by item number alone; SingleOrDefault throws when
                // more than one row matches.
                var itemPedido = dbContext.ItensPedidos
                                        .Where(x => x.NumeroItem == item.Item)
                                        .SingleOrDefault();

                // For each item the no-lot row is marked first, then the lot rows, then the billed
                // item; all three go through SaveOrUpdateEntity on the same context.
                _SinalizarConferenciaItemSemLote(numeroCarga, itemPedido, item, dbContext);
                _SinalizarConferenciaItemComLote(numeroCarga, itemPedido, item, resultado, dbContext);
                _SinalizarConferenciaItensFaturados(item, resultado, dbContext, oidUsuario, nomeUsuario, enderecoIpApiEnterprise);
            });

            // The history entry is written once, after all items are marked.
            _gravarHistoricoPedido(numeroPedido, numeroCarga, dbContext, oidUsuario);

            return new ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput>
            {
                Resultado = resultado,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Joins complement rows to billed items through RItem = Item and filters by order number
        /// and load list number. Because this is a FormattableString passed to FromSql, the two
        /// numbers are sent as query parameters.
        /// </summary>
        public FormattableString _ObterSql(int numeroPedido, int numeroCarga)
        {
            FormattableString sql = $@"
            SELECT A.*
            FROM ItemCliComplemento A, ItemFaturado B
            Where A.RItem = B.Item
            and A.NumPed = {numeroPedido}
            and B.NumeroLista = {numeroCarga}
            ";

            return sql;
        }

    }
}
