/*
 * Removes invoiced rows (ItemFaturado) from a load, either all of them, those of one order, or one
 * item of one order. Executar opens a transaction, locks every live row of the load by setting
 * SituacaoManutencao to "1", and runs a chain of business checks. If the checks pass,
 * _ContinuarAposValidacoes marks the affected order and dye items with conference situation "8",
 * writes order history and deletes the selected rows. Then Executar clears the lock and commits,
 * or rolls everything back on an exception. Database lookups are held in fields wrapped by
 * MemoizeOneArgument, each owned by one instance of the class.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Carga
{
    using Filial = Enterprise.Models.Filial;
    using Pedido = Enterprise.Models.Pedido;
    /// <summary>
    /// Keep one instance per request: the memoized lookup fields are instance state and carry
    /// results across calls made on the same object.
    /// </summary>
    public class ExcluirItensCarga
    {
        /// <summary>
        /// Returns the live rows of the load that the optional order and item filters select. A
        /// null filter means "any", and a non-positive carga, order or item gives an empty list.
        /// </summary>
        public List<ItemFaturado> _ObterItensFaturadosASeremExcluidos(
        int numeroCarga,
        int? numeroPedido,
        int? idItem,
        EnterpriseDBContext dbContext)
        {


            // A null nullable compared with <= 0 is false, so only explicit non-positive values
            // short-circuit here; for example numeroPedido = null, idItem = 3 continues.
            if (numeroCarga <= 0 || numeroPedido <= 0 || idItem <= 0)
            {
                return new List<ItemFaturado>();
            }
            // Reuses the memoized per-load query, which already excludes rows whose
            // DataCancelamento is set and includes the Pedido navigation.
            var itensFaturadosCarga = _ObterItensFaturadosCarga((numeroCarga, dbContext));

          
            // Example: load 10 with rows (order 5, item 1), (5, 2) and (7, 1). Pedido 5 with item
            // null keeps both order-5 rows, and pedido 5 with item 2 keeps only (5, 2).
            var itensFaturadosAseremExcluidos = itensFaturadosCarga.Where(i => (numeroPedido != null ? i.NumeroPedido == numeroPedido : true)).Where(i => (idItem != null ? i.Item == idItem : true)).ToList();
            return itensFaturadosAseremExcluidos;
        }
        /// <summary>
        /// Maps each invoiced row to its order item through the memoized (order, item) lookup.
        /// Distinct drops entries where the same ItemPedido instance is reached from more than one
        /// invoiced row.
        /// </summary>
        private List<ItemPedido> _ObterItensPedidoApartirDosItensFaturados(
           List<ItemFaturado> itensFaturadosCarga, EnterpriseDBContext dbContext)
        {
            var itensPedidos = itensFaturadosCarga
           .SelectMany(x => _ObterItensPedido((x.NumeroPedido, x.Item, dbContext)))
           .Distinct()
           .ToList();
            return itensPedidos;

        }
        /// <summary>
        /// Validates the request and then locks every live row of the whole load, not only the
        /// filtered ones. It returns (true, null) on success or (false, message) without writing
        /// anything.
        /// </summary>
        public (bool resultadoTravar,string mensagemResultado) _TravarItensFaturadosCarga(
          ExcluirItensCargaInput dados,
          EnterpriseDBContext dbContext)
        {
            // Both lists are taken before the pipeline because the interpolated messages below are
            // built eagerly, when Adicionar is called, and they read these lists.
            var itensFaturadosAseremExcluidos = _ObterItensFaturadosASeremExcluidos(dados.numeroCarga, dados.numeroPedido, dados.idItem, dbContext);
            var itensFaturadosCarga = _ObterItensFaturadosCarga((dados.numeroCarga, dbContext));
            // The first three rules reject explicit non-positive ids. The next three reject
            // filters that match no row, with a message that depends on which of order and item
            // were given.
            var validacao = new PipelineValidacoes<ExcluirItensCargaInput>(dados)
                .Adicionar(_ => dados.numeroCarga > 0, $"Carga [{dados.numeroCarga}] não encontrada.")

                .Adicionar(_ => dados.numeroPedido is not <= 0, $"Pedido [{dados.numeroPedido}] não encontrado.")

                .Adicionar(_ => dados.idItem is not <= 0, $"Item [{dados.idItem}] não encontrado.")

                .Adicionar(_ => dados.numeroPedido != null || itensFaturadosAseremExcluidos.Count > 0, $"Carga [{dados.numeroCarga}] não encontrada.")

                .Adicionar(_ => dados.numeroPedido != null && dados.idItem == null ? itensFaturadosAseremExcluidos.Count > 0 : true, $"Pedido [{dados.numeroPedido}] não encontrado para a carga [{dados.numeroCarga}].")

                .Adicionar(_ => dados.numeroPedido != null && dados.idItem != null ? itensFaturadosAseremExcluidos.Count > 0 : true, $"Item [{dados.idItem}] não encontrado para o pedido [{dados.numeroPedido}] e carga [{dados.numeroCarga}].")

                .Adicionar(_ => itensFaturadosCarga.All(i => (i.SituacaoManutencao?.Trim() ?? "") != "1"),$"Existem pedidos que estão em uso na Montagem de Carga/ Faturamento. Pedidos [{string.Join(",", itensFaturadosCarga.Where(i => (i.SituacaoManutencao?.Trim() ?? "") == "1").Select(i => $"{i.NumeroPedido}").Distinct().ToList())}].")

                .Adicionar(_ => itensFaturadosCarga.All(i => (i.Pedido.SituacaoManutencao?.Trim() ?? "") == ""), $"Existem pedidos que estão em uso no sistema. Pedidos [{string.Join(",", itensFaturadosCarga.Where(i => (i.Pedido.SituacaoManutencao?.Trim() ?? "") !="").Select(i => $"{i.NumeroPedido}").Distinct().ToList())}].")

                      .Executar();

            // When validation fails nothing has been marked, so the caller must not unlock.
            // _ExecutarValidacoes relies on the false flag for exactly that.
            if (!validacao.DadosValidos)
            {
                return (false, validacao.Mensagem);
            }

            // All rows of the load receive the lock. A concurrent caller then fails the
            // SituacaoManutencao != "1" rule above until _DestravarItensFaturadosCarga clears it.
            foreach (var i in itensFaturadosCarga)
            {
                i.UsuarioAlterouSitucaoManutencao = dados.usuarioLogado.Nome;
                // Each row asks the database for its current date and time separately, so the
                // timestamp comes from the server rather than the API host.
                i.DataAlterouSitucaoManutencao = new ObterDataHoraBD().Executar(dbContext);
                i.EstacaoAlterouSitucaoManutencao = dados.enderecoIpApiEnterprise;
                i.ProgramaAlterouSitucaoManutencao = "API Enterprise | " + dados.rotaApi;
                i.SituacaoManutencao = "1";
            }
            // Saves inside the transaction that Executar opened, so a later rollback also undoes
            // the lock.
            dbContext.SaveChanges();
            return (true,null);

        }
        /// <summary>
        /// Clears the maintenance flag on every live row of the load, whatever order is given. It
        /// returns (false, message) when the load has no remaining live rows, for example after
        /// every row was just deleted.
        /// </summary>
        public static (bool resultadoDestravar,string mensagemResultado) _DestravarItensFaturadosCarga(int numeroCarga,
            int? numeroPedido,
            EnterpriseDBContext dbContext)
        {
            // Queried directly rather than through the memoized field because the method is
            // static, and because rows deleted earlier in the transaction must not reappear.
            var itensFaturadosCarga = dbContext.ItensFaturados.Where(i => i.NumeroCarga == numeroCarga).Where(i => i.DataCancelamento == null).ToList();
            if (itensFaturadosCarga == null || !itensFaturadosCarga.Any())
            {
                return (false, $"Carga [{numeroCarga}] não encontrada.");
            }
            foreach (var i in itensFaturadosCarga)
            {
                i.SituacaoManutencao = "";
            }
            dbContext.SaveChanges();
            return (true, null);
        }
        /// <summary>
        /// Runs the lock step, then the business rules. It returns the validation result plus a
        /// flag telling Executar whether the lock was taken and must be released.
        /// </summary>
        public (ResultadoValidacao<ExcluirItensCargaInput>, bool) _ExecutarValidacoes(
           ExcluirItensCargaInput dados,
           EnterpriseDBContext dbContext)
        {
            // Chooses the Fusion integration message by filter shape: no filters names the load,
            // order only names the order, and order plus item names the item. Item without order
            // yields an empty string.
            Func<int, int?, int?, string> mensagemIntegracaoFusion = (numeroCarga, numeroPedido, idItem) =>
            {
                return numeroPedido == null && idItem == null
                    ? $"Carga [{numeroCarga}] referente a integração com o Fusion não poderá ser excluída."
                    : (numeroPedido != null && idItem == null ? $"Pedido [{numeroPedido}] da carga [{numeroCarga}] referente a integração com o Fusion não poderá ser excluído." :
                    (numeroPedido != null && idItem != null ? $"Item [{idItem}] do pedido [{numeroPedido}] da carga [{numeroCarga}] referente a integração com o Fusion não poderá ser excluído." : ""));
            };

            // Tonar itens a serem cancelados em uso da montagem de carga
            var resultadoTravar = _TravarItensFaturadosCarga(dados, dbContext);
            // Wraps the lock outcome in a one-rule pipeline so a lock failure reaches the caller
            // in the same ResultadoValidacao shape as the other rules.
            var validador = new PipelineValidacoes<ExcluirItensCargaInput>(dados).Adicionar(_ => resultadoTravar.Item1, _ => resultadoTravar.Item2);

            // Returning false here keeps Executar from clearing a lock that another operation may
            // hold.
            if (!resultadoTravar.Item1)
            {
                return (validador.Executar(), false);
            }


            // Same memoized list that the lock step modified, so these instances already carry
            // SituacaoManutencao "1".
            var itensFaturadosCarga = _ObterItensFaturadosCarga((dados.numeroCarga, dbContext));
            var ItensPedidos = _ObterItensPedidoApartirDosItensFaturados(itensFaturadosCarga, dbContext);
            // A pickup branch is chosen only when all order items agree on one non-null
            // CodigoFilialRetirada. Disagreement yields "ERRO" and is reported by the second rule
            // below.
            var codigofilialDeRetirada = _ObterCodigoFilialDeRetirada((dados.numeroCarga, dados.numeroPedido, dados.idItem, ItensPedidos, dbContext));
            var codigofilialDoPedido = _ObterCodigoFilialPedido((dados.numeroCarga, dados.numeroPedido, dados.idItem, itensFaturadosCarga, dbContext));

            // The "ERRO" sentinel is never looked up as a branch code, so filialRetirada stays
            // null and the order branch is used as fallback.
            var filialRetirada = codigofilialDeRetirada == "ERRO" ? null : _ObterFilial((codigofilialDeRetirada, dbContext));
            var filialPedido = _ObterFilial((codigofilialDoPedido, dbContext));
            // Example: pickup code missing and order branch Oid 42 gives 42. If neither branch is
            // found the value is 0, which fails the first rule and makes the branch-scoped
            // parameter lookups use 0.
            int oidFilialDefinitivo = filialRetirada?.Oid ?? filialPedido?.Oid ?? 0; // Retirada ou Pedido

            // Besides the branch checks, the rules block this route when certain company or branch
            // parameters are on, when the order is missing or the load comes from Fusion, and when
            // rows are invoiced, on a transport document, have active transfer notes or are being
            // conferred.
            var validacao = new PipelineValidacoes<ExcluirItensCargaInput>(dados)

                .Adicionar(_ => oidFilialDefinitivo > 0, "Não foi possivel determinar a filial da carga ou do pedido.")

                .Adicionar(_ => codigofilialDeRetirada != "ERRO", $"Itens dos pedidos da carga [{dados.numeroCarga}] possuem filial de retirada diferentes.")

                .Adicionar(_ => _BuscarParametro((Enterprise.Utils.Parametros.SistemaVendas.Empresa.PERMITE_VENDA_RETIRADA_LOCAL_TRANSFERENCIA, dados.usuarioLogado.OidEmpresa.GetValueOrDefault(), dbContext)).Resultado?.Valor != "S", "Não é permitido utilizar esta rota quando o parâmetro [Permite venda com retirada local e transferência] está ligado.")

                .Adicionar(_ => _BuscarParametro(("TIPO_SAIDA_CONFERIR_ANTES_CONFIRMAR_VENDA", oidFilialDefinitivo, dbContext)).Resultado?.Valor?.Contains("F") != true, "Não é permitido utilizar esta rota quando o parâmetro [Conferência na Saída - Tipos de entrega para conferência antes da confirmação da venda (F e/ou E)] está preenchido com os valores F e/ou E.")

                .Adicionar(_ => _BuscarParametro(("TIPO_SAIDA_CONFERIR_ANTES_CONFIRMAR_VENDA", oidFilialDefinitivo, dbContext)).Resultado?.Valor?.Contains("E") != true, "Não é permitido utilizar esta rota quando o parâmetro [Conferência na Saída - Tipos de entrega para conferência antes da confirmação da venda (F e/ou E)] está preenchido com os valores F e/ou E.")

                .Adicionar(_ => _BuscarParametro((Enterprise.Utils.Parametros.ControleDeEstoque.Filial.ENDERECAMENTO_LOCAL_FISICO, oidFilialDefinitivo, dbContext)).Resultado?.Valor != "S", "Não é permitido utilizar esta rota quando o parâmetro [Trabalha com endereçamento de local físico] está ligado.")

                .Adicionar(_ => dados.numeroPedido == null || _ObterPedido((dados.numeroPedido.Value, dbContext)) != null, $"Pedido [{dados.numeroPedido}] não encontrado.")

                .Adicionar(_ => !dbContext.ItensFaturados.Where(i => i.NumeroCarga == dados.numeroCarga && i.Roteirizador == 1).Any(), mensagemIntegracaoFusion(dados.numeroCarga, dados.numeroPedido, dados.idItem))

                .Adicionar(_ => itensFaturadosCarga.All(i => i.DataFaturamento == null), $"Existem pedidos na carga que já possuem nota fiscal de venda emitida. Pedidos [{string.Join(",", itensFaturadosCarga.Where(i => i.DataFaturamento != null).Select(i => $"{i.NumeroPedido}").Distinct().ToList())}].")

                .Adicionar(_ => _ObterItemConhecimentoTransporte((dados.numeroCarga, dados.numeroPedido, dados.idItem, dbContext)).Count <= 0, $"A carga informada está cadastrada em um conhecimento de transporte. Pedidos [{string.Join(",", _ObterItemConhecimentoTransporte((dados.numeroCarga, dados.numeroPedido, dados.idItem, dbContext)).Select(i => $"{i.NumeroPedido}").Distinct())}].")

                  .Adicionar(_ => _ObterNotasFiscaisTransferenciaItensCarga((dados.numeroCarga, dados.numeroPedido, dados.idItem, ItensPedidos, dbContext)).Count <= 0, $"Existe(m) pedido(s) com nota de transferência emitida. As notas fiscais precisam ser canceladas, para que seja permitido excluir a carga. Pedidos [{string.Join(",", _ObterNotasFiscaisTransferenciaItensCarga((dados.numeroCarga, dados.numeroPedido, dados.idItem, ItensPedidos, dbContext)).Select(i => $"{i.NumeroPedido}").Distinct().ToList())}].")

                .Adicionar(_ => _ObterConferenciasSaidaCarga((dados.numeroCarga, dados.numeroPedido, dados.idItem, ItensPedidos, dbContext)).Count <= 0, $"Existe(m) pedido(s) em processo de conferência. Pedidos [{string.Join(",", _ObterConferenciasSaidaCarga((dados.numeroCarga, dados.numeroPedido, dados.idItem, ItensPedidos, dbContext)).Select(i => $"{i.NumeroPedido}").Distinct().ToList())}].");


            // The second element is always true here, because the early return above handles a
            // failed lock.
            return (validacao.Executar(), resultadoTravar.Item1);
        }

        /// <summary>
        /// Wraps a validation message into an error result with code E000A. The text comes from the
        /// ObterMensagemErro template with %mensagem replaced.
        /// </summary>
        private ResultadoOperacao<bool> enviarMensagemDeErro(string mensagem)
        {
            return new ResultadoOperacao<bool>
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", mensagem } })
                }
            };
        }

        /// <summary>
        /// Entry point. Every write, from lock through deletion to unlock, happens inside one
        /// transaction on the caller's dbContext.
        /// </summary>
        public ResultadoOperacao<bool> Executar(ExcluirItensCargaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction must be opened before _ExecutarValidacoes, because the lock step
                // already calls SaveChanges.
                transactionContext.BeginTransaction(dbContext);
                // Even a failed validation can leave the lock saved, so the flag is checked below
                // regardless of the validation result.
                var (validacao, resultadoTravar) = _ExecutarValidacoes(dados, dbContext);
                var resultado = validacao.DadosValidos ? _ContinuarAposValidacoes(dados, dbContext) : enviarMensagemDeErro(validacao.Mensagem);
                // Unlocks after both success and validation failure. The result of
                // _DestravarItensFaturadosCarga is ignored, so an empty load after a full deletion
                // does not turn success into an error.
                if (resultadoTravar)
                {
                    _DestravarItensFaturadosCarga(dados.numeroCarga, dados.numeroPedido, dbContext);
                }
                // The lock and unlock both commit together with the deletion, so the net stored
                // state of SituacaoManutencao is cleared.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception e)
            {
                // Rolling back discards the lock along with any partial changes, so no explicit
                // unlock is attempted on this path.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
        /// <summary>
        /// Records one history entry per removed item, naming the load, product, item, version and
        /// API route. The user id defaults to 0 when OidUsuario is null.
        /// </summary>
        private static void _GerarHistoricoPedido(int numeroPedido, int numeroItem, string codigoProduto, ExcluirItensCargaInput dados, EnterpriseDBContext dbContext)
        {
            var input = new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"Exclusão item da carga! Lista: {dados.numeroCarga} - Produto: {codigoProduto} - Item: {numeroItem} - Versão: {ObterVersao.@_()}-[DELETE - {dados.rotaApi}]",
                OidUsuario = dados.usuarioLogado.OidUsuario.GetValueOrDefault(),
                DbContext = dbContext
            };
            var respostaOperacao = new GerarHistoricoPedido().Executar(input);
            respostaOperacao.RBang();
        }
        /// <summary>
        /// Performs the deletion after validation. Conference flags are set first, then history is
        /// written, then the rows are removed, all saved by one SaveChanges at the end.
        /// </summary>
        public ResultadoOperacao<bool> _ContinuarAposValidacoes(
           ExcluirItensCargaInput dados,
           EnterpriseDBContext dbContext)
        {

            // Busca os itens faturados pela montagem de carga
            var itensFaturadosCarga = _ObterItensFaturadosCarga((dados.numeroCarga, dbContext));

            // Busca os itens de pedido pertinentes aos itens faturados 
            var ItensPedidos = _ObterItensPedidoApartirDosItensFaturados(itensFaturadosCarga, dbContext);

            // Busca os itens faturados que serão alterados conforme o filtros 
            var itensFaturadosASeremExcluidos = _ObterItensFaturadosASeremExcluidos(dados.numeroCarga, dados.numeroPedido, dados.idItem, dbContext);

            // Busca os itens de pedido que serão alterados pelo exclusão de itens.
            var ItensAserExcluidos = _ObterItensPedidoApartirDosItensFaturados(itensFaturadosASeremExcluidos, dbContext);

            // Busca os Pedidos da carga que serão excluídos os itens
            var PedidosDaCarga = itensFaturadosCarga
                .Where(i => (dados.numeroPedido != null ? i.NumeroPedido == dados.numeroPedido : true))
                .Select(i => i.Pedido).Distinct().ToList();

            // Busca os itens de pedido do Pedido da Carga que será excluído os itens
            var ItensDoPedidosDaCarga = dbContext.ItensPedidos.Include(i => i.Complemento).Where(i => PedidosDaCarga.Contains(i.Pedido)).ToList();

            // Busca os itens de pedido tinta que serão excluídos os itens
            var itensPedidotintaAserExcluido = ItensPedidos.Where(i => i.Complemento.IdTinta > 0 && (_ObterProdutoComplemento((i.CodigoProduto, dbContext)).TipoComponenteTintometrico == "B")).ToList();

            // Busca os itens de pedido tinta que SÓ do Pedido da Carga que será excluído os itens
            var listaIdsTintaAseremExcluidos = itensPedidotintaAserExcluido.Where(i => itensFaturadosASeremExcluidos.Any(f => f.NumeroPedido == i.NumeroPedido && f.Item == i.NumeroItem)).Select(i => i.Complemento.IdTinta).Distinct().ToList();

            // Busca os itens de pedido Corante Pasta que está atrelado a tinta a ser excluída
            var itensPedidoCorantePastaAserExcluido = ItensDoPedidosDaCarga.Where(i => i.Complemento.IdTinta > 0 && (_ObterProdutoComplemento((i.CodigoProduto, dbContext)).TipoComponenteTintometrico == "C")).Where(i => listaIdsTintaAseremExcluidos.Contains(i.Complemento.IdTinta)).ToList();

            // Para os itens de pedido tinta aserem mantidos com situação de conferencia igual a 8
            itensPedidoCorantePastaAserExcluido.ForEach(c => {
                // With an order filter, linked dye items of other orders in the load keep their
                // current situation; without one, every linked dye item is marked.
                if (dados.numeroPedido == null || c.NumeroPedido == dados.numeroPedido)
                {
                    c.Complemento.SituacaoConferencia = "8";
                }
            });

            // Para os itens de pedido a serem cancelados estois com situação de conferência igual a 8
            ItensAserExcluidos.ForEach(i => { i.Complemento.SituacaoConferencia = "8"; });

            // Para os pedidos atualizar a situação de conferência igual a 8 SE contem todos os itens na situação de conferência igual a 8 conforme os itensFaturados a seres excluídos
            PedidosDaCarga.ForEach(p =>
            {
                // Returns tracked entities, so the Complemento values set to "8" just above are
                // what the check below sees.
                var todosOsItensDoPedido = _ObterItensPedido((p.NumeroPedido, null, dbContext)).Where(i => i.NumeroPedido == p.NumeroPedido).ToList();
                // The order flag is an int while the item flag is the string "8". An order with
                // one item not yet at "8" keeps its current SituacaoConferencia.
                if (todosOsItensDoPedido.All(i => i.Complemento.SituacaoConferencia == "8"))
                {
                    p.SituacaoConferencia = 8;
                }
            });

            // Holds item numbers only, without their order numbers.
            var ListaNumeroItemAserExcluidos = itensFaturadosASeremExcluidos.Select(i => i.Item).Distinct().ToList();

            // para cada item a ser excluído gerar histótico de pedido.
            ItensPedidos.ForEach(item =>
            {
                // Matching is by item number alone across all order items of the load. With order
                // 5, item 2 selected, an item numbered 2 in another order of the load also gets a
                // history entry.
                if (ListaNumeroItemAserExcluidos.Contains(item.NumeroItem))
                {
                    _GerarHistoricoPedido(item.NumeroPedido, item.NumeroItem, item.CodigoProduto, dados, dbContext);
                }
            });

            // Only the filtered rows are deleted, and SaveChanges also writes the conference flags
            // and history changes made above.
            dbContext.ItensFaturados.RemoveRange(itensFaturadosASeremExcluidos);
            dbContext.SaveChanges();
            return new ResultadoOperacao<bool> { Resultado = true, Status = StatusOperacao.SUCESSO};
        }
        /// <summary>
        /// Parameter lookup keyed by internal name, item Oid and context. The same
        /// TIPO_SAIDA_CONFERIR_ANTES_CONFIRMAR_VENDA request is made twice in the pipeline and goes
        /// through this wrapper both times.
        /// </summary>
        Func<(string, int, EnterpriseDBContext),ResultadoOperacao<ObterParametroOutput>> _BuscarParametro = new MemoizeOneArgument<(string, int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>((input) =>
        {
            var param = new ObterParametroInput { NomeInterno = input.Item1, OidItem = input.Item2 };
            return new ObterParametros().Executar(param, input.Item3, true);
        }).Memoize();

        /// <summary>
        /// Live rows of a load, meaning rows with DataCancelamento null, with Pedido loaded. The
        /// lock rule and the "in use" message both read i.Pedido, which depends on this Include.
        /// </summary>
        private Func<(int, EnterpriseDBContext), List<ItemFaturado>> _ObterItensFaturadosCarga = new MemoizeOneArgument<(int, EnterpriseDBContext), List<ItemFaturado>>((input) =>
        {
            // itens faturados de uma carga
            if (input.Item1 <= 0)
            {
                return new List<ItemFaturado>();
            }
            // Tracking query: the returned entities are the ones later modified by the lock and
            // removed by RemoveRange.
            var itensFaturados = input.Item2.ItensFaturados.Include(i => i.Pedido).Where(i => i.NumeroCarga == input.Item1).Where(i => i.DataCancelamento == null).ToList();
            return itensFaturados;
        }).Memoize();

        /// <summary>
        /// Items of an order with Complemento loaded. A null item number returns every item of the
        /// order, which the per-order conference check uses.
        /// </summary>
        private Func<(int numeroPedido, int? idItem, EnterpriseDBContext dbcontext), List<ItemPedido>> _ObterItensPedido = new MemoizeOneArgument<(int, int?, EnterpriseDBContext), List<ItemPedido>>((input) =>
        {
            var itensPedido = input.Item3.ItensPedidos.Include(i => i.Complemento).Where(i => i.NumeroPedido == input.Item1).Where(i => input.Item2 == null || i.NumeroItem == input.Item2).ToList();
            return itensPedido;
        }).Memoize();

        /// <summary>
        /// Product complement by code, or null when no row exists. Callers read
        /// TipoComponenteTintometrico directly, so a missing row raises an exception that Executar
        /// turns into a rollback.
        /// </summary>
        private Func<(string codigoProduto, EnterpriseDBContext dbcontext), Enterprise.Models.ProdutoComplemento> _ObterProdutoComplemento = new MemoizeOneArgument<(string, EnterpriseDBContext), Enterprise.Models.ProdutoComplemento>((input) =>
        {
            ProdutoComplemento? produtoComplemento = input.Item2.ProdutosComplemento.FirstOrDefault(i => i.CodigoProduto == input.Item1);
            return produtoComplemento;
        }).Memoize();

        /// <summary>
        /// Transport document items for the load (NumeroLista), narrowed by order and by ItemOid
        /// when those filters are given. Any match blocks the deletion.
        /// </summary>
        Func<(int, int?, int?, EnterpriseDBContext), List<ItemConhecimentoTransporte>> _ObterItemConhecimentoTransporte = new MemoizeOneArgument<(int, int?, int?, EnterpriseDBContext), List<ItemConhecimentoTransporte>>((input) =>
        {
            var itensConhecimento = input.Item4.ItensConhecimentoTransporte.Where(i => i.NumeroLista == input.Item1).Where(i => input.Item2 == null || i.NumeroPedido == input.Item2).Where(i => input.Item3 == null || i.ItemOid == input.Item3).ToList();
            return itensConhecimento;
        }).Memoize();

        /// <summary>
        /// Outgoing notes linked through each order item's NumeroOrdemNotaFiscalRetiradaItem that
        /// are not cancelled, have Atualizado true and have a TPO starting with "9". Any match
        /// blocks the deletion.
        /// </summary>
        Func<(int numeroCarga, int? numeroPedido, int? idItem, List<ItemPedido> itensPedido, EnterpriseDBContext dbcontext), List<Models.NotaFiscalSaida>> _ObterNotasFiscaisTransferenciaItensCarga = new MemoizeOneArgument<(int, int?, int?, List<ItemPedido>, EnterpriseDBContext), List<Models.NotaFiscalSaida>>((input) =>
        {
            var notasTransferencia = input.Item5.NotasFiscaisSaidas.Where(i => input.Item4.Select(x => x.NumeroOrdemNotaFiscalRetiradaItem).Contains(i.NumeroOrdem))
                .Where(i => i.DataCancelamento == null)
                .Where(i => i.Atualizado == true)
                .Where(i => EF.Functions.Like(i.TPO, "9%")).ToList();
            return notasTransferencia;
        }).Memoize();

        /// <summary>
        /// First order with the given number, or null. It is consulted only when an order filter is
        /// present.
        /// </summary>
        Func<(int,EnterpriseDBContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), Pedido>((input) =>
        {
            var pedido = input.Item2.Pedidos.FirstOrDefault(p => p.NumeroPedido == input.Item1);
            return pedido;
        }).Memoize();

        /// <summary>
        /// Output conference records with a positive conferred quantity that match the load, the
        /// order, the item, or any item number of the load's order items.
        /// </summary>
        Func<(int numeroCarga, int? numeroPedido, int? idItem, List<ItemPedido> itensPedido, EnterpriseDBContext dbcontext), List<ConfereSaidaSemLote>> _ObterConferenciasSaidaCarga = new MemoizeOneArgument<(int, int?, int?, List<ItemPedido>, EnterpriseDBContext), List<ConfereSaidaSemLote>>((input) =>
        {
            var numerosItensPedido = input.Item4.Select(i => i.NumeroItem).Distinct().ToList();
            // The conditions are OR-ed, so a record matching only the item number of some load
            // item counts even when it belongs to another load. The int cast fails at runtime if
            // NumeroItem is null on a record.
            var resultado = input.Item5.ConferenciasItensSemLote.Where(c => c.Carga == input.Item1 || c.NumeroPedido == input.Item2 || c.NumeroItem == input.Item3 || numerosItensPedido.Contains((int)c.NumeroItem)).Where(c => c.QuantidadeConferida > 0).ToList();
            return resultado;
        }).Memoize();

        /// <summary>
        /// Resolves the pickup branch: one distinct non-null code returns that code, several return
        /// "ERRO", and none returns null.
        /// </summary>
        private Func<(int numeroCarga, int? numeroPedido, int? idItem, List<ItemPedido> itensPedido, EnterpriseDBContext dbcontext), string> _ObterCodigoFilialDeRetirada = new MemoizeOneArgument<(int, int?, int?, List<ItemPedido>, EnterpriseDBContext), string>((input) =>
        {
            // Example: codes "01", "01", null reduce to ["01"] and return "01", while "01" and
            // "02" return "ERRO".
            var filiais = input.Item4.Select(p => p.CodigoFilialRetirada).Where(f => f != null).Distinct().ToList();
            if (filiais.Count == 1)
            {
                return filiais[0];
            }
            if (filiais.Count > 1)
            {
                return "ERRO";
            }
            return null;
        }).Memoize();

        /// <summary>
        /// Takes the first distinct non-null CodigoFilial from the invoiced rows. Unlike the pickup
        /// lookup, disagreement between rows is not reported.
        /// </summary>
        private Func<(int numeroCarga, int? numeroPedido, int? idItem, List<ItemFaturado> itensFaturados, EnterpriseDBContext dbcontext), string> _ObterCodigoFilialPedido = new MemoizeOneArgument<(int, int?, int?, List<ItemFaturado>, EnterpriseDBContext), string>((input) =>
        {
            var filiais = input.Item4.Select(p => p.CodigoFilial).Where(f => f != null).Distinct().ToList();
            if (filiais.Count >= 1)
            {
                return filiais[0];
            }
            return null;
        }).Memoize();

        /// <summary>
        /// Branch by code, or null when not found. It is never given the "ERRO" sentinel because
        /// the caller checks for it first.
        /// </summary>
        Func<(string, EnterpriseDBContext), Models.Filial> _ObterFilial = new MemoizeOneArgument<(string, EnterpriseDBContext), Filial>((input) =>
        {
            // A null code from either resolver short-circuits here without a query, so
            // oidFilialDefinitivo falls through to the other branch or 0.
            if (string.IsNullOrEmpty(input.Item1))
            {
                return null;
            }
            var filial = input.Item2.Filiais.FirstOrDefault(i => i.CodigoFilial == input.Item1);
            return filial;
        }).Memoize();




    }
}
