/*
 * Reserves product lots against the items of a sales order. Executar opens a transaction and runs
 * two rounds of validation. When both pass, each requested lot either gets new or topped-up
 * ReservaLoteProduto rows spread over the matching order items, or only a note that it had no
 * balance, and the call returns every reservation of the affected items. Between the two
 * validation rounds the order's SituacaoManutencao is set to "S" and committed on its own. The
 * instance flag _situacaoManutencaoAlterada records this step, and Executar's finally block then
 * calls AlterarSituacaoManutencaoPedido. Lookups shared by validation and reservation live in
 * delegate fields built with MemoizeOneArgument and are called with the same argument tuples from
 * many places.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.LoteProduto.Conversores;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Pedido;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.LoteProduto
{
    using LoteProduto = Enterprise.Models.LoteProduto;
    using Pedido = Enterprise.Models.Pedido;
    using Categoria = Enterprise.Models.Categoria;
    using HistoricoPedido = Enterprise.Models.HistoricoPedido;
    using ControleIntegracao = Enterprise.Models.ControleIntegracao;

    /// <summary>
    /// The flag and every lookup delegate are instance fields, so each new ReservarLotesProduto
    /// gets its own set. Executar clears the flag itself at the start of every call, because the
    /// flag is the only state that decides what the finally block does.
    /// </summary>
    public class ReservarLotesProduto
    {
        private Log log = new Log("Log");

        /// <summary>
        /// Becomes true only after the order's SituacaoManutencao was set to "S" and committed.
        /// Executar reads it in finally to decide whether to call AlterarSituacaoManutencaoPedido.
        /// An order rejected in the first validation round leaves it false, so that order's marker
        /// is not touched by this run.
        /// </summary>
        private bool _situacaoManutencaoAlterada;

        /// <summary>
        /// Reads the parameter DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE.
        /// _ObterDadosTonalidadeOuBitola fills the oidItem element with the user's OidFilial. A
        /// trimmed value of "S" switches the bitola and tonalidade lookup from Classificacao to
        /// Descendencia.
        /// </summary>
        private Func<(int oidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola = new MemoizeOneArgument<(int oidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>((input) =>
        {
            ObterParametroInput obterParametroInput = new ObterParametroInput
            {
                NomeInterno = "DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE",
                OidItem = input.oidItem
            };

            return new ObterParametros().Executar(obterParametroInput, input.dbContext, true);
        })
        .Memoize();

        /// <summary>
        /// Only Resultado.OidFilial of this result is read in this class. It is read without
        /// checking Status, so Resultado must be present for any lot validation or reservation to
        /// proceed.
        /// </summary>
        public Func<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>((input) =>
        {
            return new ObterDadosUsuario().Executar(input.oidUsuario, input.dbContext);
        })
        .Memoize();

        private Func<(int numeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada> _ObterNota = new MemoizeOneArgument<(int numeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada>((input) =>
        {
            return input.dbContext.NotasFiscaisEntradas.Include(x => x.ItensNota).ThenInclude(x => x.Produto).ThenInclude(y => y.Complemento)
                .Include(x => x.ComplementoNotaFiscalEntrada).Where(x => x.NumeroOrdem == input.numeroOrdem).SingleOrDefault();
        })
        .Memoize();

        /// <summary>
        /// Resolves a bitola or tonalidade description tied to a supplier. oidItem receives the
        /// supplier oid, and oidCategoriaPai receives Oid.Categoria.BITOLA or
        /// Oid.Categoria.TONALIDADE. The result carries the category's Oid and Nome, and its Oid is
        /// later used as OidBitola or OidTonalidade of LotesProdutos.
        /// </summary>
        private Func<(int oidItem, int oidCategoriaPai, string nome, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade?> _ObterDadosTonalidadeOuBitolaClassificacao = new MemoizeOneArgument<(int oidItem, int oidCategoriaPai, string nome, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade?>((input) =>
        {
            // The trimmed category name must equal the input exactly, and the input itself is not
            // trimmed. FirstOrDefault picks one row when several classifications match.
            Classificacao? dadosTonBit = input.dbContext.Classificacoes.Include(x => x.Categoria).Where(x => x.ItemOid == input.oidItem && x.Categoria.CategoriaPaiOid == input.oidCategoriaPai 
                    && x.Oid > 7 && x.Categoria.Nome.Trim() == input.nome).FirstOrDefault();

            // A null result makes _ValidarDescricaoTonalidadeOuBitola return false. _BuscarLote's
            // validation would then dereference the null when it reads .Oid.
            if (dadosTonBit == null)
            {
                return null;
            }

            return new DadosBitolaOuTonalidade
            {
                Oid = dadosTonBit.Categoria.Oid,
                Descricao = dadosTonBit.Categoria.Nome
            };
        })
        .Memoize();

        /// <summary>
        /// The supplier-independent variant. It searches the direct Descendencia rows under the
        /// BITOLA or TONALIDADE category, skips the row that points back to the category itself,
        /// and matches the child's trimmed name. The child category oid is returned as the Oid.
        /// </summary>
        private Func<(int oidCategoria, string nomeCategoria, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade?> _ObterDadosTonalidadeOuBitolaDescendencia = new MemoizeOneArgument<(int oidCategoria, string nomeCategoria, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade?>((input) =>
        {
            Descendencia? dadosTonBit = input.dbContext.Descendencias.Include(x => x.CategoriaInferior)
                .Where(x => x.OidCategoriaSuperior == input.oidCategoria && x.OidCategoriaInferior != input.oidCategoria 
                    && x.CategoriaInferior.Nome.Trim() == input.nomeCategoria).FirstOrDefault();

            if (dadosTonBit == null)
            {
                return null;
            }

            return new DadosBitolaOuTonalidade
            {
                Oid = dadosTonBit.OidCategoriaInferior,
                Descricao = dadosTonBit.CategoriaInferior.Nome
            };
        })
        .Memoize();

        /// <summary>
        /// Loads the order with its items, their products and complements, and DepositoOrigem.
        /// Every validation and reservation step reads the order through this delegate with the
        /// same (numeroPedido, dbContext) tuple. Returns null when the number does not exist, and
        /// SingleOrDefault throws if the number matches more than one order.
        /// </summary>
        private Func<(int numeroPedido, EnterpriseDBContext dbContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Pedido>((input) =>
        {
            return input.dbContext.Pedidos.Include(x => x.ItensPedido).ThenInclude(x => x.Produto).ThenInclude(x => x.Complemento).Include(x => x.DepositoOrigem)
                .Where(x => x.NumeroPedido == input.numeroPedido).SingleOrDefault();
        })
        .Memoize();

        private Func<(int oidIntegracao, string chavePrimaria, string chavePrimariaRelacionada, EnterpriseDBContext dbContext), ControleIntegracao?> _ObterControleIntegracao = new MemoizeOneArgument<(int oidIntegracao, string chavePrimaria, string chavePrimariaRelacionada, EnterpriseDBContext dbContext), ControleIntegracao?>((input) =>
        {
            ControleIntegracao? controleIntegracao = input.dbContext.ControlesIntegracoes.Where(x => x.OidIntegracao == input.oidIntegracao 
                && x.OidOperacao == Oid.Categoria.TipoOperacaoIntegracao.CONFERENCIA_PEDIDO_SAIDA && x.OidStatus == Oid.StatusIntegracao.ENVIADO 
                && x.ChavePrimaria.Trim() == input.chavePrimaria && x.ChavePrimariaRelacionada.Trim() == input.chavePrimariaRelacionada)
                .OrderByDescending(x => x.DataStatus).FirstOrDefault();

            input.dbContext.DisposeEntity(controleIntegracao);

            return controleIntegracao;
        })
        .Memoize();

        /// <summary>
        /// Returns the load's ItemFaturado rows for the order that have neither DataCancelamento
        /// nor DataFaturamento. ToList makes the result an empty list rather than null when nothing
        /// matches. Callers pass this list as itensFaturadosNaCarga, and a null or empty list means
        /// the whole order applies.
        /// </summary>
        private Func<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>?> _ObterItensFaturados = new MemoizeOneArgument<(int numeroPedido, int numeroCarga, EnterpriseDBContext dbContext), List<ItemFaturado>?>((input) =>
        {
            return input.dbContext.ItensFaturados.Where(x => x.NumeroPedido == input.numeroPedido && x.NumeroCarga == input.numeroCarga 
                && x.DataCancelamento == null && x.DataFaturamento == null).ToList();
        })
        .Memoize();

        /// <summary>
        /// Same filter as _ObterItensFaturados without the NumeroCarga condition. Only reached from
        /// _ValidarItensFaturadosEmUso when no load was given.
        /// </summary>
        private Func<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>?> _ObterItensFaturadosSemCarga = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>?>((input) =>
        {
            return input.dbContext.ItensFaturados.Where(x => x.NumeroPedido == input.numeroPedido && x.DataCancelamento == null 
                && x.DataFaturamento == null).ToList();
        })
        .Memoize();

        /// <summary>
        /// Returns the WMS category itself plus its direct children, filtered by Oid &gt; 7.
        /// _ExecutarValidacoesGerais accepts an OidIntegracao only if it is one of these oids.
        /// </summary>
        private Func<EnterpriseDBContext, List<Categoria>?> _ObterTiposIntegracaoWMS = new MemoizeOneArgument<EnterpriseDBContext, List<Categoria>?>((dbContext) =>
        {
            return dbContext.Categorias.Where(x => (x.Oid == Oid.Categoria.TipoIntegracao.WMS || x.CategoriaPaiOid == Oid.Categoria.TipoIntegracao.WMS) && x.Oid > 7).ToList();
        })
        .Memoize();

        /// <summary>
        /// Builds one ItemFilialEstoque per distinct (product, filial) pair among the order items,
        /// keeping only rows whose ControlaLote is true. The same product can appear twice if its
        /// items are picked up at different filiais, and
        /// _ValidarQuatidadeMinimaDiferenteMesmoProduto relies on that.
        /// </summary>
        private Func<(Pedido pedido, EnterpriseDBContext dbContext), List<ItemFilialEstoque>> _ObterItensFiliaisEstoqueControlamLotePedido = new MemoizeOneArgument<(Pedido pedido, EnterpriseDBContext dbContext), List<ItemFilialEstoque>>((input) =>
        {
            List<ItemFilialEstoque> listaItensFiliaisEstoque = new List<ItemFilialEstoque>();

            input.pedido.ItensPedido.ForEach(item =>
            {
                // The filial is the item's CodigoFilialRetirada when it is not blank, otherwise
                // the order's Filial. The same rule is used for lots, reservations and output
                // below. SingleOrDefault throws if the database holds two matching stock rows.
                ItemFilialEstoque? itemFilialEstoque = input.dbContext.ItensFiliaisEstoque.Include(x => x.Produto).ThenInclude(y => y.Complemento)
                .Where(x => x.CodigoFilial == (!string.IsNullOrWhiteSpace(item.CodigoFilialRetirada) ? item.CodigoFilialRetirada : input.pedido.Filial)
                    && x.CodigoProduto == item.CodigoProduto && (x.ControlaLote ?? false)).SingleOrDefault();

                input.dbContext.DisposeEntity(itemFilialEstoque);

                // Adds the row only if the list does not already hold one with the same product
                // and filial, and adds null otherwise or when nothing was found. For example, two
                // items of product P at filial 01 give [row, null].
                listaItensFiliaisEstoque.Add((itemFilialEstoque != null) ? (listaItensFiliaisEstoque.Where(x => x != null && x.CodigoProduto == itemFilialEstoque.CodigoProduto
                                    && x.CodigoFilial == itemFilialEstoque.CodigoFilial).SingleOrDefault() == null ? itemFilialEstoque : null) : null!);
            });

            // Removes the null placeholders, so the result holds only distinct rows that control
            // lots. It can be empty.
            return listaItensFiliaisEstoque.Where(x => x != null).ToList();
        })
        .Memoize();

        /// <summary>
        /// Picks the order items that can receive a reservation for a product: the TipoEntrega must
        /// be "E" or "F". Without load items the product code is compared untrimmed. With load
        /// items, the item's trimmed code must also appear among the load's trimmed codes.
        /// </summary>
        private Func<(Pedido pedido, string codigoProduto, List<ItemFaturado>? itensFaturadosNaCarga), List<ItemPedido>> _ObterListaItensPedidoParaReserva = new MemoizeOneArgument<(Pedido pedido, string codigoProduto, List<ItemFaturado>? itensFaturadosNaCarga), List<ItemPedido>>((input) =>
        {
            if (input.itensFaturadosNaCarga == null || input.itensFaturadosNaCarga.Count <= 0)
            {
                return input.pedido.ItensPedido.Where(x => x.CodigoProduto == input.codigoProduto
                && (x.TipoEntrega == "E" || x.TipoEntrega == "F")).ToList();
            }

            // Because the item code must equal codigoProduto anyway, this branch yields either the
            // same items as the first branch (with trimmed comparison) or none when the product is
            // not in the load.
            return input.pedido.ItensPedido.Where(x => input.itensFaturadosNaCarga.Select(y => y.CodigoProduto.Trim()).ToList().Contains(x.CodigoProduto.Trim())
                && x.CodigoProduto.Trim() == input.codigoProduto && (x.TipoEntrega == "E" || x.TipoEntrega == "F")).ToList();
        })
        .Memoize();

        /// <summary>
        /// Chooses the minimum sale quantity: the filial stock row's VendaMinima if positive, else
        /// the product complement's VendaMinima if positive, else null. For example, stock 0 and
        /// complement 6 give 6, and null leaves the multiple check out.
        /// </summary>
        private Func<ItemFilialEstoque, decimal?> _ObterVendaMinimaProduto = new MemoizeOneArgument<ItemFilialEstoque, decimal?>((itemFilialEstoque) =>
        {
            if ((itemFilialEstoque.VendaMinima != null) && (itemFilialEstoque.VendaMinima > 0))
            {
                return itemFilialEstoque.VendaMinima;
            }

            if ((itemFilialEstoque.Produto.Complemento.VendaMinima != null) && (itemFilialEstoque.Produto.Complemento.VendaMinima > 0))
            {
                return itemFilialEstoque.Produto.Complemento.VendaMinima;
            }

            return null;
        })
        .Memoize();

        /// <summary>
        /// Finds the stored lot by lot text, tonalidade and bitola oids, filial and product. pedido
        /// is part of the tuple but not of the query. Returns null when no lot matches, and
        /// SingleOrDefault throws when several do.
        /// </summary>
        private Func<(string codigoProduto, LoteProdutoInput loteInput, Pedido pedido, int oidBitola, int oidTonalidade, string codigoFilial, EnterpriseDBContext dbContext), LoteProduto?> _BuscarLote = new MemoizeOneArgument<(string codigoProduto, LoteProdutoInput loteInput, Pedido pedido, int oidBitola, int oidTonalidade, string codigoFilial, EnterpriseDBContext dbContext), LoteProduto?>((input) =>
        {
            LoteProduto? lote = input.dbContext.LotesProdutos.Where(x => x.Lote == input.loteInput.Lote
                && x.OidTonalidade == input.oidTonalidade && x.OidBitola == input.oidBitola
                    && x.CodigoFilial == input.codigoFilial && x.CodigoProduto == input.codigoProduto).SingleOrDefault();

            input.dbContext.DisposeEntity(lote);

            return lote;
        })
        .Memoize();

        /// <summary>
        /// Entry point. It runs the initial checks, marks the order, runs the general checks and
        /// the reservation inside a transaction, and commits or rolls back. Validation failures
        /// come back as ERRO with code E000A. Exceptions are turned into a result by
        /// ObterResultadoOperacaoParaExcecao instead of propagating.
        /// </summary>
        public ResultadoOperacao<List<ReservarLoteProdutoOutput>> Executar(int numeroPedido, ReservarLotesProdutoInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ResultadoOperacao<List<ReservarLoteProdutoOutput>> resultadoResponseSucess;
            // Cleared here so a flag left from an earlier call on the same instance cannot trigger
            // the finally block for this order.
            _situacaoManutencaoAlterada = false;

            try
            {
                transactionContext.BeginTransaction(dbContext);

                // A null input becomes an empty ReservarLotesProdutoInput. It then fails the "list
                // of items" rule instead of throwing on dados.
                dados = dados ?? new ReservarLotesProdutoInput();

                ResultadoValidacao<int> resultadoValidacoes = _ExecutarValidacoes(numeroPedido, dados, oidUsuario,
                    dbContext, transactionContext);

                // Reached with DadosValidos true only after both validation rounds passed, so
                // _ContinuarAposValidacao can assume that the lots, bitolas and tonalidades
                // resolve.
                if (resultadoValidacoes.DadosValidos)
                {
                    resultadoResponseSucess = _ContinuarAposValidacao(numeroPedido, oidUsuario, dados, dbContext);
                }
                else
                {
                    // The validation message is inserted into the E000A text through the %mensagem
                    // placeholder of ObterMensagemErro.
                    resultadoResponseSucess = new ResultadoOperacao<List<ReservarLoteProdutoOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacoes.Mensagem }
                            })
                        }
                    };
                }

                // Commits even when validation failed. In that case no reservation was written,
                // because only _ContinuarAposValidacao adds rows.
                transactionContext.Commit();
            }
            catch (Exception exception)
            {
                // Undoes the reservations and history rows written in the current transaction. It
                // does not undo the "S" marker, which was committed in an earlier transaction by
                // _AlterarSituacaoManutencaoEExecutarValidacoesGerais.
                transactionContext.Rollback();

                resultadoResponseSucess = ObterResultadoOperacaoParaExcecao<List<ReservarLoteProdutoOutput>>.Obter(exception);
            }
            finally
            {
                // Runs after commit or rollback alike, but only when this call set the marker. It
                // passes string.Empty as the new situation for the order.
                if (_situacaoManutencaoAlterada)
                {
                    ResultadoOperacao<bool> alterarSituacaoManutencaoPedido = new AlterarSituacaoManutencaoPedido().Executar(numeroPedido,
                        string.Empty, dbContext);
                }
            }

            return resultadoResponseSucess;
        }

        /// <summary>
        /// Marks the order as in maintenance before the general checks. The order is loaded again,
        /// SituacaoManutencao is set to "S", and the change is saved and committed immediately.
        /// This makes the marker visible outside the main transaction. The flag is then raised, a
        /// fresh transaction is opened for the remaining work, and the general validations run in
        /// it.
        /// </summary>
        public ResultadoValidacao<int> _AlterarSituacaoManutencaoEExecutarValidacoesGerais(int numeroPedido, ReservarLotesProdutoInput dados, int oidUsuario,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            Pedido pedido = _ObterPedido((numeroPedido, dbContext));
            pedido.SituacaoManutencao = "S";

            dbContext.Update(pedido);
            dbContext.SaveChanges();
            // Committing here ends the transaction Executar opened. The BeginTransaction below is
            // what Executar's later Commit or Rollback acts on.
            transactionContext.Commit();
            _situacaoManutencaoAlterada = true;

            transactionContext.BeginTransaction(dbContext);

            return _ExecutarValidacoesGerais(numeroPedido, dados, oidUsuario, dbContext, transactionContext);
        }

        /// <summary>
        /// Initial checks on the order header, made before the order is marked. The order number
        /// must be positive and must exist. CodigoDepositoOrigem and SituacaoManutencao must be
        /// blank, the latter because another run sets it to "S". SituacaoVenda must be "1" or "2".
        /// If a load is given, none of its open ItemFaturado rows may have a SituacaoManutencao.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int numeroPedido, ReservarLotesProdutoInput dados, int oidUsuario,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            Pedido pedido = _ObterPedido((numeroPedido, dbContext));

            ResultadoValidacao<int> resultadoValidacoes = new PipelineValidacoes<int>(0)
                .Adicionar(_ => numeroPedido > 0,
                    $"O numeroPedido deve ser maior que 0.")
                .Adicionar(_ => pedido != null,
                    _ => $"Pedido não encontrado para o NumeroPedido [{numeroPedido}].")
                .Adicionar(_ => string.IsNullOrWhiteSpace(pedido.CodigoDepositoOrigem),
                    _ => $"O pedido [{numeroPedido}] possui retirada de mercadoria de depósito (PedicliCad.DepOrigem !=  “”.")
                .Adicionar(_ => string.IsNullOrWhiteSpace(pedido.SituacaoManutencao),
                    _ => $"O pedido [{numeroPedido}] está em uso por outro processo.")
                .Adicionar(_ =>
                {
                    // Without a NumeroCarga the load-in-use rule does not apply.
                    if (dados.NumeroCarga == null)
                    {
                        return true;
                    }

                    return _ValidarItensFaturadosEmUso(numeroPedido, dados, dbContext);
                }, _ => $"O pedido [{numeroPedido}], NumeroCarga [{dados.NumeroCarga}] está em uso por outro processo.")
                .Adicionar(_ => (pedido.SituacaoVenda == "1") || (pedido.SituacaoVenda == "2"),
                    _ => $"O pedido [{numeroPedido}] NÃO encontra-se Aguardando Faturamento OU Faturado.")
                .Executar();

            // Returning here skips the marking step, so _situacaoManutencaoAlterada stays false
            // and the finally block leaves the order as it was.
            if (!resultadoValidacoes.DadosValidos)
            {
                return resultadoValidacoes;
            }

            return _AlterarSituacaoManutencaoEExecutarValidacoesGerais(numeroPedido, dados, oidUsuario, dbContext, transactionContext);
        }

        /// <summary>
        /// Checks the request body against the order. OidIntegracao must be a WMS category and
        /// requires a NumeroCarga. NumeroCarga must be positive and have open ItemFaturado rows.
        /// ListaItens must not be empty. Then come per-item, per-lot and per-item total rules, all
        /// added to one pipeline that is executed at the end.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoesGerais(int numeroPedido, ReservarLotesProdutoInput dados, int oidUsuario,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            Pedido pedido = _ObterPedido((numeroPedido, dbContext));

            PipelineValidacoes<int> resultadoValidacoes = new PipelineValidacoes<int>(0)
                .Adicionar(_ => dados.OidIntegracao == null || _ObterTiposIntegracaoWMS(dbContext).Select(x => x.Oid).Contains(dados.OidIntegracao.Value),
                    _ => $"OidOperacao [{dados.OidIntegracao}] inválido.")
                .Adicionar(_ => dados.OidIntegracao == null || dados.NumeroCarga != null,
                    _ => $"É obrigatório informar o NumeroCarga se o OidOperacao for informado.")
                .Adicionar(_ => dados.NumeroCarga == null || dados.NumeroCarga > 0,
                    $"O NumeroCarga, se informado, deve ser maior que 0.")
                .Adicionar(_ => dados.NumeroCarga == null || _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)).Count > 0,
                    _ => $"Não foram encontrados registros em 'Itemfaturado' para o NumeroPedido [{numeroPedido}] e NumeroCarga [{dados.NumeroCarga}].")
                .Adicionar(_ => dados.ListaItens != null && dados.ListaItens.Count > 0,
                    "É necessário informar a lista de itens.");

            // Per-item rules. The code must be present, it must exist in the order or in the load,
            // the product must control lots at its movement filial, the minimum sale must agree
            // across filiais, and the item must list at least one lot.
            dados.ListaItens?.ForEach(item =>
            {
                resultadoValidacoes.Adicionar(_ => !string.IsNullOrWhiteSpace(item.CodigoProduto),
                        _ => $"É obrigatório informar o CodigoProduto para os itens a serem reservados.")
                    .Adicionar(_ => _ValidarInputProduto(item.CodigoProduto, pedido, dados.NumeroCarga != null ? 
                            _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null),
                        _ => $"O produto [{item.CodigoProduto}], não existe no pedido [{numeroPedido}] e carga [{(dados.NumeroCarga != null ? dados.NumeroCarga.ToString() : "Não Informada")}].")
                    .Adicionar(_ => _ValidarProdutoControlaLote(numeroPedido, item.CodigoProduto, dbContext),
                        _ => $"O produto [{item.CodigoProduto}], não controla lote na filial de movimentação.")
                    .Adicionar(_ => _ValidarQuatidadeMinimaDiferenteMesmoProduto(numeroPedido, item.CodigoProduto, dbContext),
                        _ => $"O produto [{item.CodigoProduto}], possui vendas mínimas diferentes cadastradas.")
                    .Adicionar(_ => item.ListaLotes != null && item.ListaLotes.Count > 0,
                        _ => $"É necessário informar a lista de lotes para o produto [{item.CodigoProduto}].");
            });

            // Only checked when OidIntegracao was given, which the earlier rule ties to a
            // NumeroCarga being present.
            resultadoValidacoes.Adicionar(_ => dados.OidIntegracao == null || _ValidarControleIntegracao(numeroPedido, dados, dbContext),
                _ => $"O pedido [{numeroPedido}] não foi enviado através do ControleIntegracao.");

            // Supplier and filial come from the first order item with the product. A missing item
            // or product gives supplier 0, which then matches no Classificacao. The filial falls
            // back to the order's Filial when CodigoFilialRetirada is blank.
            dados.ListaItens?.ForEach(item =>
            {
                var oidFornecedor = pedido.ItensPedido.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault()?.Produto?.OidFornecedor ?? 0;

                string codigoFilial = !string.IsNullOrWhiteSpace(pedido.ItensPedido
                    .Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault()?.CodigoFilialRetirada) ?
                    pedido.ItensPedido.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault()?.CodigoFilialRetirada :
                    pedido.Filial;

                // Per-lot rules. The lot needs a lot text, a positive quantity, and non-blank
                // descriptions that resolve to registered bitola and tonalidade. It must name a
                // stored lot for that filial, and its quantity must be a multiple of the minimum
                // sale. When the order's DepositoOrigem accepts sample minimums, a multiple of the
                // sample minimum is also accepted.
                item.ListaLotes?.ForEach(loteInput => resultadoValidacoes.Adicionar(_ => !string.IsNullOrWhiteSpace(loteInput.Lote),
                        _ => $"É obrigatório informar o Lote para os itens da lista de lotes do produto [{item.CodigoProduto}].")
                    .Adicionar((_) => loteInput.QuantidadePrimeiraUnidade > 0,
                        _ => $"É obrigatório informar QuantidadePrimeiraUnidade maior que 0 para os itens da lista de lotes do produto [{item.CodigoProduto}].")
                    .Adicionar(_ => !string.IsNullOrWhiteSpace(loteInput.DescricaoBitola),
                        _ => $"É obrigatório informar o DescricaoBitola para os itens da lista de lotes do produto [{item.CodigoProduto}].")
                    .Adicionar(_ => _ValidarDescricaoTonalidadeOuBitola(loteInput.DescricaoBitola, Oid.Categoria.BITOLA, 
                            pedido.ItensPedido.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault().Produto.OidFornecedor.GetValueOrDefault(),
                            dbContext, oidUsuario),
                        _ => $"DescricaoBitola (produto: {item.CodigoProduto}) não foi previamente cadastrada.")
                    .Adicionar(_ => !string.IsNullOrWhiteSpace(loteInput.DescricaoTonalidade),
                        _ => $"É obrigatório informar o DescricaoTonalidade para os itens da lista de lotes do produto [{item.CodigoProduto}].")
                    .Adicionar(_ => _ValidarDescricaoTonalidadeOuBitola(loteInput.DescricaoTonalidade, Oid.Categoria.TONALIDADE, 
                            pedido.ItensPedido.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault().Produto.OidFornecedor.GetValueOrDefault(),
                            dbContext, oidUsuario),
                        _ => $"DescricaoTonalidade (produto: {item.CodigoProduto}) não foi previamente cadastrada.")
                    .Adicionar(_ => _BuscarLote((item.CodigoProduto, loteInput, pedido, _ObterDadosTonalidadeOuBitola(loteInput.DescricaoBitola, Oid.Categoria.BITOLA,
                        oidFornecedor, dbContext, oidUsuario).Oid, _ObterDadosTonalidadeOuBitola(loteInput.DescricaoTonalidade, Oid.Categoria.TONALIDADE,
                        oidFornecedor, dbContext, oidUsuario).Oid, codigoFilial, dbContext)) != null,
                        _ => $"Lote [{loteInput.Lote}], DescricaoBitola [{loteInput.DescricaoBitola}] e DescricaoTonalidade [{loteInput.DescricaoTonalidade}] do produto: {item.CodigoProduto} não encontrado.")
                    .Adicionar(_ => pedido.DepositoOrigem == null || pedido.DepositoOrigem.AceitaQuantidadeMinimaAmostra == false ? _ValidarQuatidadeMinimaParaVenda(numeroPedido, item.CodigoProduto,
                        loteInput.QuantidadePrimeiraUnidade, dbContext) : true,
                        _ => $"A QuantidadePrimeiraUnidade informada do produto: {item.CodigoProduto} [{loteInput.QuantidadePrimeiraUnidade}], deve ser um multiplo da venda mínima do produto.")
                    .Adicionar(_ => pedido.DepositoOrigem != null && pedido.DepositoOrigem.AceitaQuantidadeMinimaAmostra == true ? (_ValidarQuatidadeMinimaParaVenda(numeroPedido, item.CodigoProduto,
                        loteInput.QuantidadePrimeiraUnidade, dbContext) || _ValidarQuatidadeMinimaAmostra(numeroPedido, item.CodigoProduto,
                        loteInput.QuantidadePrimeiraUnidade, dbContext)) : true,
                        _ => $"A QuantidadePrimeiraUnidade informada do produto: {item.CodigoProduto} [{loteInput.QuantidadePrimeiraUnidade}], deve ser um multiplo da venda mínima do produto OU da quantidade mínima para amostra."));

                // Per-item totals over all of the item's lots. The total must fit within the
                // item's order quantity and within the quantity on items with TipoEntrega "E" or
                // "F". None of those items may be billed yet. The total must not exceed what is
                // still unreserved for the product on this order.
                resultadoValidacoes.Adicionar(_ => _ValidarQuantidadeItemPedido(item.CodigoProduto, item.ListaLotes, pedido, dados.NumeroCarga != null ? 
                            _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null),
                        _ => $"A soma da QuantidadePrimeiraUnidade dos lotes do produto [{item.CodigoProduto}] deve ser menor ou igual a soma das quantidades do produto no orçamento.")
                    .Adicionar(_ => _ValidarTipoEntregaExpedicaoFutura(item.CodigoProduto, item.ListaLotes, pedido, dados.NumeroCarga != null ?
                            _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null),
                        _ => $"Não existe quantidade suficiente do produto [{item.CodigoProduto}] com Tipo de Entrega = Expedição/Futura no pedido [{numeroPedido}].")
                    .Adicionar(_ => _ValidarPedidoSemNotaFiscalEmitida(item.CodigoProduto, pedido, dados.NumeroCarga != null ?
                            _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null),
                        _ => $"O produto [{item.CodigoProduto}] do pedido [{numeroPedido}], já possui nota fiscal emitida.")
                    .Adicionar(_ => _ValidarQuantidadeEmAbertoParaReservaLote(item.CodigoProduto, item.ListaLotes, pedido, dados.NumeroCarga != null ?
                            _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null, dbContext),
                        _ => $"A soma da QuantidadePrimeiraUnidade dos lotes do produto [{item.CodigoProduto}] deve ser menor ou igual a quantidade em aberto para reserva de lote.");
            });

            return resultadoValidacoes.Executar();
        }

        /// <summary>
        /// True only when the description resolves and the stored name, trimmed, equals the input
        /// exactly. For example, input "12" matches stored "12 ", but input " 12" does not.
        /// </summary>
        public bool _ValidarDescricaoTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, int oidFornecedor,
            EnterpriseDBContext dbContext, int oidUsuario)
        {
            DadosBitolaOuTonalidade? dadosTonalidadeOuBitola = _ObterDadosTonalidadeOuBitola(descricaoTonalidadeOuBitola, oidTonalidadeOuBitola, 
                oidFornecedor, dbContext, oidUsuario);

            if ((dadosTonalidadeOuBitola != null) && !string.IsNullOrWhiteSpace(dadosTonalidadeOuBitola.Descricao))
            {
                return (dadosTonalidadeOuBitola.Descricao?.Trim() == descricaoTonalidadeOuBitola);
            }

            return false;
        }

        /// <summary>
        /// Resolves a bitola or tonalidade to its category oid. The user's filial decides the
        /// parameter that is read. A parameter value other than "S", including null, uses the
        /// supplier-bound Classificacao lookup; "S" uses the Descendencia lookup, which ignores the
        /// supplier.
        /// </summary>
        public DadosBitolaOuTonalidade? _ObterDadosTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, 
            int oidFornecedor, EnterpriseDBContext dbContext, int oidUsuario)
        {
            ResultadoOperacao<ObterDadosUsuarioOutput> dadosUsuarioResultadoOperacao = _ObterDadosUsuario((oidUsuario, dbContext));

            int oidFilial = dadosUsuarioResultadoOperacao.Resultado.OidFilial;
            ResultadoOperacao<ObterParametroOutput> buscarParametroDesvincularFornecedorCadastroTonalidadeBitola = _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola((oidFilial, dbContext));
            string valorParametro = buscarParametroDesvincularFornecedorCadastroTonalidadeBitola.Resultado.Valor;

            if (valorParametro?.Trim() != "S")
            {
                return _ObterDadosTonalidadeOuBitolaClassificacao((oidFornecedor, oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext));
            }
            else
            {
                return _ObterDadosTonalidadeOuBitolaDescendencia((oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext));
            }
        }

        /// <summary>
        /// Compares the sum of the lot quantities with the item's total order quantity. For
        /// example, items of 10 and 5 and lots of 8 and 6 give 15 &gt;= 14, so the check passes.
        /// </summary>
        public bool _ValidarQuantidadeItemPedido(string codigoProduto, List<LoteProdutoInput> listaLotes, Pedido pedido,
            List<ItemFaturado>? itensFaturadosNaCarga)
        {
            return (_ObterTotalQuantidadeItemPedido(codigoProduto, pedido, itensFaturadosNaCarga) >= listaLotes.Select(x => x.QuantidadePrimeiraUnidade).Sum());
        }

        /// <summary>
        /// Without load items, it sums Quantidade over every order item with the product. With load
        /// items it sums only if the product appears in the load, otherwise 0. For example, a
        /// product absent from the load gives 0, and any positive lot total then fails.
        /// </summary>
        public decimal _ObterTotalQuantidadeItemPedido(string codigoProduto, Pedido pedido,
            List<ItemFaturado>? itensFaturadosNaCarga)
        {
            if ((itensFaturadosNaCarga == null) || (itensFaturadosNaCarga.Count <= 0))
            {
                return pedido.ItensPedido.Where(x => (x.CodigoProduto.Trim() == codigoProduto))
                    .Select(x => x.Quantidade).Sum();
            }

            return pedido.ItensPedido.Where(x => itensFaturadosNaCarga.Select(y => y.CodigoProduto.Trim()).Contains(x.CodigoProduto.Trim()) 
                && x.CodigoProduto.Trim() == codigoProduto)            
                .Select(x => x.Quantidade).Sum();
        }

        /// <summary>
        /// Gathers what the reservation step needs for one lot: the stored lot, its movements
        /// flagged Atualizado, and this order's reservations of that lot. It dereferences every
        /// lookup directly. It is only reached from _ProcessarItens after the validations, which
        /// include checks that the bitola, tonalidade and lot resolve.
        /// </summary>
        public SaldoReservaLote _ObterSaldoReservaLote(string codigoProduto, LoteProdutoInput loteInput, Pedido pedido,
            int oidUsuario, EnterpriseDBContext dbContext)
        {
            int oidFornecedorProduto = pedido.ItensPedido.Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault().Produto.OidFornecedor.GetValueOrDefault();

            string codigoFilial = !string.IsNullOrWhiteSpace(pedido.ItensPedido.Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault().CodigoFilialRetirada) ?
                pedido.ItensPedido.Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault().CodigoFilialRetirada : pedido.Filial;

            int oidBitola = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoBitola, Oid.Categoria.BITOLA, oidFornecedorProduto,
                dbContext, oidUsuario).Oid;

            int oidTonalidade = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoTonalidade, Oid.Categoria.TONALIDADE, oidFornecedorProduto,
                dbContext, oidUsuario).Oid;

            LoteProduto? lote = _BuscarLote((codigoProduto, loteInput, pedido, oidBitola, oidTonalidade, codigoFilial, dbContext));

            // Only movements with Atualizado true are kept; a null Atualizado counts as false.
            // SaldoReservaLote receives these together with the reservations, and _ProcessarItens
            // compares its Saldo to the requested quantity.
            List<MovimentacaoLoteProduto>? movimentacoesLote = dbContext.MovimentacoesLotesProdutos.Where(x => x.CodigoFilial == lote.CodigoFilial
                && x.CodigoProduto == lote.CodigoProduto && x.LoteInterno == lote.LoteInterno && x.LoteInterno == lote.LoteInterno
                && (x.Atualizado ?? false)).ToList();

            log.Debug($"lote.CodigoFilial: " + lote.CodigoFilial);
            log.Debug($"lote.LoteInterno: " + lote.LoteInterno);
            log.Debug($"pedido.NumeroPedido: {pedido.NumeroPedido}");
            log.Debug($"codigoProduto: " + codigoProduto);

            // Reservations are narrowed to this order, so reservations of the same lot by other
            // orders are not part of this list.
            List<ReservaLoteProduto>? reservasLote = dbContext.ReservasLotesProdutos.Where(x => x.CodigoFilial == lote.CodigoFilial
                && x.CodigoProduto == codigoProduto && x.LoteInterno == lote.LoteInterno && x.NumeroPedido == pedido.NumeroPedido).ToList();

            return new SaldoReservaLote
            {
                Lote = lote,
                MovimentacoesLote = movimentacoesLote,
                ReservasLote = reservasLote
            };
        }

        /// <summary>
        /// The open quantity is the item's order total minus every reservation already recorded for
        /// the order and product, across all lots and filiais. For example, with 20 ordered, 12
        /// reserved and lots asking 10, the open quantity is 8 and the check fails. A null open
        /// quantity also fails.
        /// </summary>
        public bool _ValidarQuantidadeEmAbertoParaReservaLote(string codigoProduto, List<LoteProdutoInput> listaLotes, Pedido pedido,
            List<ItemFaturado>? itensFaturadosNaCarga, EnterpriseDBContext dbContext)
        {
            decimal? quantidadeEmAbertoParaReserva = _ObterTotalQuantidadeItemPedido(codigoProduto, pedido, itensFaturadosNaCarga) - 
                        dbContext.ReservasLotesProdutos.Where(x => x.NumeroPedido == pedido.NumeroPedido && x.CodigoProduto == codigoProduto).Sum(x => x.Quantidade);

            decimal quantidadeTotalInput = listaLotes.Select(x => x.QuantidadePrimeiraUnidade).Sum();

            return ((quantidadeEmAbertoParaReserva >= quantidadeTotalInput) && (quantidadeEmAbertoParaReserva != null));
        }

        /// <summary>
        /// If the product's complement has no positive QuantidadeMinimaAmostra, any quantity
        /// passes. Otherwise the quantity must be a multiple of it. The stock row is taken with
        /// SingleOrDefault, so a product controlled at two filiais throws here.
        /// </summary>
        public bool _ValidarQuatidadeMinimaAmostra(int numeroPedido, string codigoProduto, decimal quantidadePrimeiraUnidade, EnterpriseDBContext dbContext)
        {
            if (!(_ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext)).Where(x => x.CodigoProduto == codigoProduto).SingleOrDefault().Produto.Complemento.QuantidadeMinimaAmostra > 0))
            {
                return true;
            }

            return _ValidarValorMultiplo(quantidadePrimeiraUnidade, _ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext)).Where(x => x.CodigoProduto == codigoProduto).SingleOrDefault().Produto.Complemento.QuantidadeMinimaAmostra);
        }

        /// <summary>
        /// Fails when the product's stock rows mix a null or zero VendaMinima with a positive one,
        /// or when the positive values differ. Differences are found by comparing each positive
        /// value to their mean. For example, 2 and 4 give a mean of 3, so 2 differs and the result
        /// is false, while 3 and 3 give true.
        /// </summary>
        public bool _ValidarQuatidadeMinimaDiferenteMesmoProduto(int numeroPedido, string codigoProduto, EnterpriseDBContext dbContext)
        {
            List<ItemFilialEstoque> itemFilialEstoque = _ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext))
                    .Where(x => x.CodigoProduto == codigoProduto).ToList();

            bool temItemComParametroZerado = itemFilialEstoque.Where(x => (x.VendaMinima == null || x.VendaMinima == 0)).ToList().Count > 0
                        && itemFilialEstoque.Where(x => (x.VendaMinima > 0)).ToList().Count > 0 ? true : false;

            decimal somaVendasMinimas = itemFilialEstoque.Where(x => (x.VendaMinima > 0)).ToList().Select(x => x.VendaMinima).Sum() ?? 0;
            int quantidadeItensComVendaMinima = itemFilialEstoque.Select(x => x.VendaMinima).Where(x => (x > 0)).ToList().Count;

            bool temItenDiferentes = (somaVendasMinimas > 0) ? 
                    itemFilialEstoque.Select(x => x.VendaMinima ?? 0).Where(x => x > 0).ToList()
                    .Aggregate(false, (acc, cur) => acc = acc || (quantidadeItensComVendaMinima > 0 ? cur != (somaVendasMinimas / quantidadeItensComVendaMinima) : false)) : false;

            return (!temItemComParametroZerado && !temItenDiferentes);
        }

        /// <summary>
        /// Quantity must be a multiple of the minimum chosen by _ObterVendaMinimaProduto, using the
        /// first stock row for the product. No minimum at all lets any quantity pass.
        /// </summary>
        public bool _ValidarQuatidadeMinimaParaVenda(int numeroPedido, string codigoProduto, decimal quantidadePrimeiraUnidade, EnterpriseDBContext dbContext)
        {
            if (!_ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext)).Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault()).HasValue)
            {
                return true;
            }
            
            return _ValidarValorMultiplo(quantidadePrimeiraUnidade, _ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext)).Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault()).Value);
        }

        /// <summary>
        /// True when the product has at least one lot-controlled stock row at the filial its order
        /// items are taken from. The comparison is exact, so codes with extra spaces do not match.
        /// </summary>
        public bool _ValidarProdutoControlaLote(int numeroPedido, string codigoProduto, EnterpriseDBContext dbContext)
        {
            return _ObterItensFiliaisEstoqueControlamLotePedido((_ObterPedido((numeroPedido, dbContext)), dbContext)).Select(x => x.CodigoProduto).Contains(codigoProduto);
        }

        /// <summary>
        /// Requires a ControleIntegracao row sent for CONFERENCIA_PEDIDO_SAIDA whose ChavePrimaria
        /// is the load number. For a WMS child category, ChavePrimariaRelacionada must also be the
        /// order number. For the WMS category itself it must be empty. For example, order 123 and
        /// load 45 need ChavePrimaria "45" and ChavePrimariaRelacionada "123". NumeroCarga.Value
        /// throws if no load was given.
        /// </summary>
        public bool _ValidarControleIntegracao(int numeroPedido, ReservarLotesProdutoInput dados,
            EnterpriseDBContext dbContext)
        {
            if (dados.OidIntegracao != Oid.Categoria.TipoIntegracao.WMS)
            {
                return dbContext.ControlesIntegracoes.Where(x => x.OidIntegracao == Oid.Categoria.TipoIntegracao.WMS
                    && x.ChavePrimariaRelacionada == (numeroPedido.ToString()) && x.ChavePrimaria == dados.NumeroCarga.Value.ToString()
                        && x.OidOperacao == Oid.Categoria.TipoOperacaoIntegracao.CONFERENCIA_PEDIDO_SAIDA
                        && x.OidStatus == Oid.StatusIntegracao.ENVIADO).FirstOrDefault() != null;
            }

            return dbContext.ControlesIntegracoes.Where(x => x.OidIntegracao == Oid.Categoria.TipoIntegracao.WMS
                    && x.ChavePrimariaRelacionada == (string.Empty) && x.ChavePrimaria == dados.NumeroCarga.Value.ToString()
                        && x.OidOperacao == Oid.Categoria.TipoOperacaoIntegracao.CONFERENCIA_PEDIDO_SAIDA
                        && x.OidStatus == Oid.StatusIntegracao.ENVIADO).FirstOrDefault() != null;
        }

        /// <summary>
        /// Without load items, the product must be among the order's item codes. With load items,
        /// it must be among the load's codes instead. Both comparisons are exact and untrimmed.
        /// </summary>
        public bool _ValidarInputProduto(string produtoInput, Pedido pedido, List<ItemFaturado>? itensFaturadosNaCarga)
        {
            if ((itensFaturadosNaCarga == null) || (itensFaturadosNaCarga.Count <= 0))
            {
                return pedido.ItensPedido.Select(x => x.CodigoProduto).Contains(produtoInput);
            }
            
            return itensFaturadosNaCarga.Select(x => x.CodigoProduto).Contains(produtoInput);
        }

        /// <summary>
        /// True when none of the reservable items for the product has a SituacaoFaturamento other
        /// than 0. An empty selection also passes.
        /// </summary>
        public bool _ValidarPedidoSemNotaFiscalEmitida(string codigoProduto, Pedido pedido, List<ItemFaturado>? itensFaturadosNaCarga)
        {
            List<ItemPedido> itensMesmoCodigoProduto = _ObterListaItensPedidoParaReserva((pedido, codigoProduto, itensFaturadosNaCarga));

            return itensMesmoCodigoProduto.Where(x => x.SituacaoFaturamento != 0).FirstOrDefault() == null;
        }

        /// <summary>
        /// The reservable items for the product ("E" or "F" delivery) must add up to at least the
        /// requested lot total. The check fails outright when no such item exists.
        /// </summary>
        public bool _ValidarTipoEntregaExpedicaoFutura(string codigoProduto, List<LoteProdutoInput> listaLotes, Pedido pedido,
            List<ItemFaturado>? itensFaturadosNaCarga)
        {
            List<ItemPedido> itensMesmoCodigoProduto = _ObterListaItensPedidoParaReserva((pedido, codigoProduto, itensFaturadosNaCarga));

            if (itensMesmoCodigoProduto.Count > 0)
            {
                return (itensMesmoCodigoProduto.Select(x => x.Quantidade).Sum() >= listaLotes.Select(x => x.QuantidadePrimeiraUnidade).Sum());
            }
            
            return false;
        }

        /// <summary>
        /// True when no open ItemFaturado row of the load, or of the whole order without a load,
        /// carries a non-blank SituacaoManutencao.
        /// </summary>
        public bool _ValidarItensFaturadosEmUso(int numeroPedido, ReservarLotesProdutoInput dados,
            EnterpriseDBContext dbContext)
        {
            if (dados.NumeroCarga != null)
            {
                return _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)).Where(x => !string.IsNullOrWhiteSpace(x.SituacaoManutencao)).FirstOrDefault() == null;
            }
            
            return _ObterItensFaturadosSemCarga((numeroPedido, dbContext)).Where(x => !string.IsNullOrWhiteSpace(x.SituacaoManutencao)).FirstOrDefault() == null;
        }

        /// <summary>
        /// The quantity must be at least the base and divide evenly by it. For example, base 2.5
        /// accepts 7.5 and rejects 6 (remainder 1) and 2. Callers only pass positive bases; a zero
        /// base would make decimal % throw DivideByZeroException.
        /// </summary>
        public bool _ValidarValorMultiplo(decimal quantidadePrimeiraUnidade, decimal valorBase)
        {
            return (quantidadePrimeiraUnidade >= valorBase && ((quantidadePrimeiraUnidade % valorBase) == 0));
        }
        
        /// <summary>
        /// Builds, but does not add, a new history row for the order. Filial, vendor, release and
        /// situation fields are copied from the order's most recent history entry. When none exists
        /// it falls back to empty strings, SituacaoVenda "1" and SituacaoConferencia 0. The oid and
        /// date come from GerarOid and the database clock, and _ProcessarItens adds the row to the
        /// context.
        /// </summary>
        public HistoricoPedido _GerarHistoricoPedido(int numeroPedido, string historico, int oidUsuario,
            EnterpriseDBContext dbContext)
        {
            HistoricoPedido historicoPedido = dbContext.HistoricosPedidos.Where(x => x.NumeroPedido == numeroPedido)
                .OrderByDescending(x => x.Data).FirstOrDefault();

            dbContext.DisposeEntity(historicoPedido);

            HistoricoPedido model = new HistoricoPedido
            {
                Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
                Data = new ObterDataHoraBD().Executar(dbContext),
                CodigoFilial = historicoPedido?.CodigoFilial ?? string.Empty,
                NumeroPedido = historicoPedido?.NumeroPedido ?? numeroPedido,
                OidUsuario = oidUsuario,
                CodigoSenhaLiberacao = historicoPedido?.CodigoSenhaLiberacao ?? string.Empty,
                SituacaoVenda = historicoPedido?.SituacaoVenda ?? "1",
                SituacaoConferencia = historicoPedido?.SituacaoConferencia ?? 0,
                TipoLiberacao = historicoPedido?.TipoLiberacao ?? string.Empty,
                Historico = historico,
                CodigoVendedor = historicoPedido?.CodigoVendedor ?? string.Empty
            };

            return model;
        }

        /// <summary>
        /// Runs the reservation for every requested item in list order, then reads back the
        /// reservations to build the response. Both steps use the transaction Executar opened.
        /// </summary>
        public ResultadoOperacao<List<ReservarLoteProdutoOutput>> _ContinuarAposValidacao(int numeroPedido, int oidUsuario, ReservarLotesProdutoInput dados,
            EnterpriseDBContext dbContext)
        {
            dados.ListaItens.ForEach(item =>
            {
                _ProcessarItens(numeroPedido, item, dados, oidUsuario, dbContext);
            });

            ResultadoOperacao<List<ReservarLoteProdutoOutput>> resultado = new ResultadoOperacao<List<ReservarLoteProdutoOutput>>
            {
                Resultado = _ObterDadosOutput(numeroPedido, dados, dbContext),
                Status = StatusOperacao.SUCESSO
            };

            return resultado;
        }

        /// <summary>
        /// Returns all reservations held by the affected order items, including ones made before
        /// this call, not just the quantities reserved now. With a load, only items whose trimmed
        /// product code appears in the load are included; without one, every order item is.
        /// </summary>
        public List<ReservarLoteProdutoOutput> _ObterDadosOutput(int numeroPedido, ReservarLotesProdutoInput dados,
            EnterpriseDBContext dbContext)
        {
            List<ReservaLoteProduto> listaReservas = new List<ReservaLoteProduto>();

            Pedido pedido = _ObterPedido((numeroPedido, dbContext));
            
            List<ItemFaturado>? itensFaturadosNaCarga = dados.NumeroCarga != null ? _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, 
                dbContext)) : null;
            
            List<ItemPedido> itensAcessarReserva = dados.NumeroCarga != null ? pedido.ItensPedido.Where(x => itensFaturadosNaCarga.Where(y => y.CodigoProduto.Trim() == x.CodigoProduto.Trim()).FirstOrDefault() != null).ToList()
                : pedido.ItensPedido;

            itensAcessarReserva.ForEach(item =>
            {
                // Uses the same filial rule as the reservation step, so each item's reservations
                // are read from the filial they were written to.
                string codigoFilial = !string.IsNullOrWhiteSpace(item.CodigoFilialRetirada) ? item.CodigoFilialRetirada : pedido.Filial;

                List<ReservaLoteProduto> listaReservasItem = dbContext.ReservasLotesProdutos.Where(x => x.CodigoFilial == codigoFilial && x.CodigoProduto == item.CodigoProduto
                    && x.NumeroPedido == numeroPedido && x.Item == item.NumeroItem).ToList();

                listaReservas.AddRange(listaReservasItem);
            });

            return _ConverterParaDadosOutput(listaReservas, dbContext);
        }

        /// <summary>
        /// Pairs each reservation with its lot by filial, product and LoteInterno and hands both to
        /// ConversorReservarLoteProdutoOutput. The lot may be null when none matches, and
        /// SingleOrDefault throws when several do.
        /// </summary>
        private List<ReservarLoteProdutoOutput> _ConverterParaDadosOutput(List<ReservaLoteProduto> listaReservas, EnterpriseDBContext dbContext)
        {
            List<ReservarLoteProdutoOutput> listaDadosOutput = new List<ReservarLoteProdutoOutput>();

            listaReservas.ForEach(reserva =>
            {
                LoteProduto? lote = dbContext.LotesProdutos.Where(x => x.CodigoFilial == reserva.CodigoFilial && x.CodigoProduto == reserva.CodigoProduto
                    && x.LoteInterno == reserva.LoteInterno).SingleOrDefault();

                listaDadosOutput.Add(new ConversorReservarLoteProdutoOutput().Converter(reserva, lote, dbContext));
            });

            return listaDadosOutput;
        }

        /// <summary>
        /// Handles one item's lots in list order. A lot whose Saldo covers its quantity is reserved
        /// across the order items; otherwise only a history note about the missing balance is
        /// written. Every lot adds one history row, and a single SaveChanges stores them after the
        /// loop.
        /// </summary>
        private void _ProcessarItens(int numeroPedido, ItemLotesProdutoInput item, ReservarLotesProdutoInput dados, int oidUsuario,
            EnterpriseDBContext dbContext)
        {
            item.ListaLotes.ForEach(loteInput =>
            {
                log.Debug("Lote: " + loteInput.Lote);
                log.Debug($"Lote Quant: {loteInput.QuantidadePrimeiraUnidade}");

                SaldoReservaLote saldo = _ObterSaldoReservaLote(item.CodigoProduto, loteInput, _ObterPedido((numeroPedido, dbContext)), oidUsuario, dbContext);

                log.Debug($"saldo.Saldo: {saldo.Saldo}");
                log.Debug($"saldo.Movimentacoes: {saldo.MovimentacoesLote.Count}");
                log.Debug($"saldo.Reservas: {saldo.ReservasLote.Count}");
                log.Debug($"saldo/Quant: {saldo.Saldo >= loteInput.QuantidadePrimeiraUnidade}");

                // Saldo is compared with the lot's requested quantity. For example, a Saldo of 5
                // against a request of 8 records the "no balance" history and reserves nothing.
                HistoricoPedido historicoPedido = saldo.Saldo >= loteInput.QuantidadePrimeiraUnidade ?
                    _ReservarAtualizarReservaLote(item.CodigoProduto, numeroPedido, item, loteInput, saldo.Lote, dados.NumeroCarga != null ?
                       _ObterItensFaturados((numeroPedido, dados.NumeroCarga.Value, dbContext)) : null, oidUsuario, dbContext) :
                    _GerarHistoricoPedido(numeroPedido, $"Produto: [{item.CodigoProduto}] - Lote: [{loteInput.Lote}] - " +
                    $"Qtde: [{loteInput.QuantidadePrimeiraUnidade}] - Não possui saldo disponível no ERP - " +
                    $"API Enterprise| [POST - ReservaLote] - versão {ObterVersao._()}", oidUsuario, dbContext);

                dbContext.Add(historicoPedido);
            });

            // Reservation rows are already saved by _GravarReservaLote and _AtualizarReservaLote.
            // This call persists the history rows added in the loop.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Spreads one lot's quantity over the product's reservable order items, in list order,
        /// until it is used up. Items with no reservation get a new row. Items not yet fully
        /// reserved get their row for this lot increased, or a new one if they have none for it.
        /// Fully reserved items are skipped. Returns the history row for the lot.
        /// </summary>
        public HistoricoPedido _ReservarAtualizarReservaLote(string codigoProduto, int numeroPedido, ItemLotesProdutoInput item, LoteProdutoInput loteInput, 
            LoteProduto lote, List<ItemFaturado>? itensFaturadosNaCarga, int oidUsuario,
            EnterpriseDBContext dbContext)
        {
            Pedido pedido = _ObterPedido((numeroPedido, dbContext));

            // Loaded once before the loop, this list covers every lot of the product for this
            // order at the lot's filial. Rows written during the loop are not added to it, so each
            // item's reserved amount is judged from this snapshot.
            List<ReservaLoteProduto> reservasLotePedido = dbContext.ReservasLotesProdutos.Where(x => x.CodigoFilial == lote.CodigoFilial
                    && x.CodigoProduto == codigoProduto && x.NumeroPedido == numeroPedido).ToList();

            decimal saldoQuantidadeParaReservarLote = loteInput.QuantidadePrimeiraUnidade;

            List<ItemPedido> itensMesmoCodigoProduto = _ObterListaItensPedidoParaReserva((pedido, codigoProduto, itensFaturadosNaCarga));

            log.Debug($"itensMesmoCodigoProduto: {itensMesmoCodigoProduto.Count}");
            log.Debug($"reservasLotePedido: {reservasLotePedido.Count}");

            itensMesmoCodigoProduto.ForEach(item =>
            {
                log.Debug($"ITEM: {item.NumeroItem}");
                log.Debug($"(reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null): {(reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null)}");

                ReservaLoteProduto? reservaLoteProduto = reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null && reservasLotePedido.Where(x => x.Item == item.NumeroItem && x.LoteInterno == lote.LoteInterno).FirstOrDefault() != null ?
                reservasLotePedido.Where(x => x.Item == item.NumeroItem && x.LoteInterno == lote.LoteInterno).FirstOrDefault() : null;

                log.Debug($"{item.NumeroItem}: saldoQuantidadeParaReservarLote > decimal.Zero: {saldoQuantidadeParaReservarLote > decimal.Zero}");
                log.Debug($"{item.NumeroItem}: saldoQuantidadeParaReservarLote > decimal.Zero: {saldoQuantidadeParaReservarLote > decimal.Zero}");
                log.Debug($"{item.NumeroItem}: reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null: {reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null}");
                log.Debug($"reservasLotePedido.Where(x => x.Item == item.NumeroItem).Sum(x => x.Quantidade) < item.Quantidade: {reservasLotePedido.Where(x => x.Item == item.NumeroItem).Sum(x => x.Quantidade) < item.Quantidade}");

                // Carries the unreserved remainder from item to item, and once it reaches 0 the
                // remaining items are left alone. For example, 12 units over items of 10 and 5
                // with no reservations gives a new row of 10, then a new row of 2, leaving 0.
                saldoQuantidadeParaReservarLote = (saldoQuantidadeParaReservarLote > decimal.Zero) ? 
                    (((reservasLotePedido.Count() == 0) || reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() == null) ? _GravarReservaLote(lote.CodigoFilial, lote.LoteInterno, reservasLotePedido, item, saldoQuantidadeParaReservarLote, 
                        dbContext) :
                    (((reservasLotePedido.Where(x => x.Item == item.NumeroItem).Sum(x => x.Quantidade) < item.Quantidade) && reservasLotePedido.Where(x => x.Item == item.NumeroItem).FirstOrDefault() != null) ?
                        ((reservaLoteProduto != null) ? _AtualizarReservaLote(reservaLoteProduto, item, saldoQuantidadeParaReservarLote, dbContext) : 
                            _GravarReservaLote(lote.CodigoFilial, lote.LoteInterno, reservasLotePedido, item, saldoQuantidadeParaReservarLote, dbContext)) 
                    : saldoQuantidadeParaReservarLote)) : 0;
            });

            return _GerarHistoricoPedido(numeroPedido, $"Produto: [{item.CodigoProduto}] - Lote Reservado: [{loteInput.Lote}] - " +
                $"Qtde: [{loteInput.QuantidadePrimeiraUnidade}] - " +
                $"API Enterprise| [POST - ReservaLote] - versão {ObterVersao._()}", oidUsuario, dbContext);
        }

        /// <summary>
        /// Adds to an existing reservation row for the item and lot. Room is the item quantity
        /// minus what the database already holds for the item across all lots. For example, an item
        /// of 10 with 4 on this lot and 2 on another, asked for 7, gets 4 added, so the row becomes
        /// 8 and 3 is returned.
        /// </summary>
        private decimal _AtualizarReservaLote(ReservaLoteProduto reservaLoteProduto, ItemPedido item, decimal saldoQuantidadeParaReservarLote, EnterpriseDBContext dbContext)
        {
            decimal quantidadePossivel = item.Quantidade - (dbContext.ReservasLotesProdutos.Where(x => x.CodigoFilial == reservaLoteProduto.CodigoFilial
                && x.CodigoProduto == reservaLoteProduto.CodigoProduto && x.NumeroPedido == reservaLoteProduto.NumeroPedido
                && x.Item == item.NumeroItem).Sum(x => x.Quantidade) ?? 0);

            decimal quantidadeAdicionar = (saldoQuantidadeParaReservarLote <= quantidadePossivel) ? saldoQuantidadeParaReservarLote : quantidadePossivel;

            reservaLoteProduto.Quantidade = reservaLoteProduto.Quantidade + quantidadeAdicionar;

            dbContext.Update(reservaLoteProduto);
            dbContext.SaveChanges();

            // The leftover goes back to the loop in _ReservarAtualizarReservaLote for the next
            // item.
            return (saldoQuantidadeParaReservarLote - quantidadeAdicionar);
        }

        /// <summary>
        /// Writes a new reservation row for the item and lot with ReservadoPor "1" and an empty
        /// CodigoDeposito. The quantity is capped by the item's room, and the unreserved leftover
        /// is returned. For example, an item of 5 asked for 8 with nothing reserved gets 5 and
        /// returns 3.
        /// </summary>
        private decimal _GravarReservaLote(string codigoFilial, string loteInterno, List<ReservaLoteProduto> reservasLotePedido, ItemPedido item, decimal saldoQuantidadeParaReservarLote, EnterpriseDBContext dbContext)
        {
            log.Debug($"{item.NumeroItem}: saldoQuantidadeParaReservarLote: {saldoQuantidadeParaReservarLote}");
            log.Debug($"{item.NumeroItem}: saldoQuantidadeParaReservarLote <= item.Quantidade: {saldoQuantidadeParaReservarLote <= item.Quantidade}");
            log.Debug($"{item.NumeroItem}: reservasLotePedido.Count > 0: {reservasLotePedido.Count > 0}");

            // Room is measured against the snapshot from _ReservarAtualizarReservaLote, not the
            // database. A null Quantidade counts as 0.
            decimal quantidadePossivel = item.Quantidade - (reservasLotePedido.Where(x => x.Item == item.NumeroItem)?.Sum(x => x.Quantidade.GetValueOrDefault()) ?? decimal.Zero);

            log.Debug($"{item.NumeroItem}: quantidadePossivel: {quantidadePossivel}");

            decimal quantidadeAdicionar = (saldoQuantidadeParaReservarLote <= quantidadePossivel) ? saldoQuantidadeParaReservarLote : quantidadePossivel;

            log.Debug($"{item.NumeroItem}: quantidadeAdicionar: {quantidadeAdicionar}");

            ReservaLoteProduto reservaLoteProduto = new ReservaLoteProduto
            {
                CodigoFilial = codigoFilial,
                NumeroPedido = item.NumeroPedido,
                CodigoProduto = item.CodigoProduto,
                LoteInterno = loteInterno,
                Quantidade = quantidadeAdicionar,
                Item = item.NumeroItem,
                ReservadoPor = "1",
                CodigoDeposito = string.Empty
            };

            dbContext.Add(reservaLoteProduto);
            dbContext.SaveChanges();

            log.Debug($"{item.NumeroItem}: saldoQuantidadeParaReservarLote - quantidadeAdicionar: {saldoQuantidadeParaReservarLote - quantidadeAdicionar}");

            return (saldoQuantidadeParaReservarLote - quantidadeAdicionar);
        }
    }
}
