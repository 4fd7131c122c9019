/*
 * Turns the EncomendaExpressa items of a sales order (those with ComprarTotal == 1) into purchase
 * orders, one for each pair of supplier and branch that should generate the order. Executar first
 * runs _ExecutarValidacoes, which checks the input and then every supplier, branch and product
 * that will be used. Only then does it open a transaction and let _ContinuarAposValidacoes build
 * and save each purchase order through cadastrarPedidoDeCompra, along with history rows and,
 * optionally, links from purchase items to sales items. If validation fails or any step throws,
 * the transaction is rolled back when one was begun, and desfazerEncomendaExpressa is called for
 * the same sales order. The private delegate fields hold the lookups, and both the validation
 * phase and the generation phase call them.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.SrvCusto;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;
using static Enterprise.Utils.Parametros.NucleoComum;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Enterprise.UseCases.PedidoDeCompra
{
    /// <summary>
    /// Contract used by callers; every collaborator is passed into each call rather than injected,
    /// so one instance can serve any context or transaction.
    /// </summary>
    public interface ICadastrarPedidoDeCompraEncomendaExpressa
    {
        /// <summary>
        /// Returns success with one OutputItem per generated purchase order, a validation failure
        /// carrying code E000A, or a result mapped from an unexpected exception.
        /// </summary>
        ResultadoOperacao<CadastrarPedidoDeCompraEncomendaExpressa.Output> Executar(CadastrarPedidoDeCompraEncomendaExpressa.Input input, EnterpriseDBContext dbContext, ITransactionContext transaction, ICadastrarPedidoDeCompra cadastrarPedidoDeCompra, ICalcularCustos calcularCustos, IObterDataHoraBD obterDataHoraBD, IObterProximoDiaUtil obterProximoDiaUtil, IDesfazerEncomendaExpressa desfazerEncomendaExpressa);
    }

    /// <summary>
    /// Stateless apart from the lookup delegates below, which are built once per instance from
    /// MemoizeOneArgument with a tuple key that includes the dbContext.
    /// </summary>
    public class CadastrarPedidoDeCompraEncomendaExpressa : ICadastrarPedidoDeCompraEncomendaExpressa
    {
        /// <summary>
        /// Loads the user's data through ObterDadosUsuario; callers read OidFilial and OidEmpresa
        /// from it.
        /// </summary>
        private readonly Func<(int UsuarioOid, EnterpriseDBContext dbContext), ObterDadosUsuarioOutput> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ObterDadosUsuarioOutput>(input =>
        {
            var (usuarioOid, dbContext) = input;

            return new ObterDadosUsuario().Executar(usuarioOid, dbContext).RBang();
        }).Memoize();

        /// <summary>
        /// Reads the branch parameter for delivery days as an integer, which
        /// _DeterminarDataPrevisaoFaturamentoEntrega adds to the order date; for example "5" gives
        /// 5, while a missing value or "abc" gives 0, so the forecast then starts from the order
        /// date itself.
        /// </summary>
        private readonly Func<(int FilialOid, EnterpriseDBContext dbContext), int> _ObterParametroPedidoCompraDiasEntrega = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(input =>
        {
            var (filialOid, dbContext) = input;

            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.PEDIDO_COMPRA_DIAS_ENTREGA,
                OidItem = filialOid,
            }, dbContext, suppressError: false).RBang();

            // The null-conditional covers a parameter that comes back null, which then falls
            // through to 0.
            var valorString = parametro?.Valor;

            if (valorString != null && int.TryParse(valorString, out var valorNumerico))
            {
                return valorNumerico;
            }

            return 0;
        }).Memoize();

        /// <summary>
        /// Reads the branch flag that decides whether purchase items are linked to sales items in
        /// _GerarPedidoCompra.
        /// </summary>
        private readonly Func<(int FilialOid, EnterpriseDBContext dbContext), bool> _ObterParametroRelacionaCompraVendaSobEncomendaAtivado = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(input =>
        {
            var (filialOid, dbContext) = input;

            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.RELACIONA_PEDIDO_COMPRA_ORCAMENTO_SOB_ENCOMENDA,
                OidItem = filialOid,
            }, dbContext, suppressError: false).RBang();

            var valor = parametro?.Valor;

            // The compare ignores case, so "S" and "s" enable the flag; any other text, or no
            // value, leaves it off.
            if (valor != null && string.Compare(valor, "S", true) == 0)
            {
                return true;
            }

            return false;
        }).Memoize();

        /// <summary>
        /// Resolves the TPO for automatic purchase orders: the branch parameter holds a TPOs Oid,
        /// and its HierarquiaNumero is returned. A value that is missing, non-numeric or not
        /// greater than 7 yields string.Empty.
        /// </summary>
        private readonly Func<(int FilialOid, EnterpriseDBContext dbContext), string> _ObterParametroPedidoCompraTpoPedidoAutomatico = new MemoizeOneArgument<(int, EnterpriseDBContext), string>(input =>
        {
            var (filialOid, dbContext) = input;

            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.PEDIDO_COMPRA_TPO_PEDIDO_AUTOMATICO,
                OidItem = filialOid,
            }, dbContext, suppressError: false).RBang();

            var valorString = parametro?.Valor;

            if (valorString != null && int.TryParse(valorString, out var valorNumerico) && valorNumerico > 7)
            {
                // When no TPOs row has that Oid, FirstOrDefault yields null; validation treats
                // null the same as empty and rejects the branch.
                var valor = dbContext.TPOs
                    .Where(p => p.Oid == valorNumerico)
                    .Select(p => p.HierarquiaNumero)
                    .FirstOrDefault();

                return valor;
            }

            return string.Empty;
        }).Memoize();

        /// <summary>
        /// Returns the sales order items that go into one purchase order: those of the given
        /// supplier whose effective pickup branch is one of the given branch codes, limited to
        /// EncomendaExpressa items with ComprarTotal == 1.
        /// </summary>
        private readonly Func<(int FornecedorOid, int NumeroPedido, List<string> CodigosFiliais, EnterpriseDBContext dbContext), List<ItemPedido>> _BuscarItensPedido = new MemoizeOneArgument<(int, int, List<string>, EnterpriseDBContext), List<ItemPedido>>(input =>
        {
            var (fornecedorOid, numeroPedido, codigosFiliais, dbContext) = input;

            // The effective branch is CodigoFilialRetirada, or CodigoFilial when
            // CodigoFilialRetirada is blank; for example, an item with an empty
            // CodigoFilialRetirada and CodigoFilial "03" counts as branch "03". This must match
            // the rule used in _DeterminarFornecedorFilialPedidoCompra, or grouped branches would
            // find no items.
            var result = dbContext.ItensPedidos
                .Where(p => p.NumeroPedido == numeroPedido)
                .Where(p => p.Produto.OidFornecedor == fornecedorOid)
                .Where(p => codigosFiliais.Contains(string.IsNullOrWhiteSpace(p.CodigoFilialRetirada) ? p.CodigoFilial : p.CodigoFilialRetirada))
                .Where(p => p.Complemento.EncomendaExpressa == true)
                .Where(p => p.Complemento.ComprarTotal == 1)
                .Select(p => new ItemPedido()
                {
                    CodigoProduto = p.CodigoProduto,
                    Quantidade = p.Quantidade,
                    Unidade = p.Unidade,
                    NumeroItem = p.NumeroItem,
                    CodigoComprador = p.Produto.CodigoComprador
                })
                .ToList();

            return result;
        }).Memoize();

        /// <summary>
        /// Decides how the order's express items are split into purchase orders: one
        /// FornecedorFilialPedido for each supplier and generating branch, carrying every pickup
        /// branch whose items it covers.
        /// </summary>
        private readonly Func<(int NumeroPedido, EnterpriseDBContext dbContext), List<FornecedorFilialPedido>> _DeterminarFornecedorFilialPedidoCompra = new MemoizeOneArgument<(int, EnterpriseDBContext), List<FornecedorFilialPedido>>(input =>
        {
            var (numeroPedido, dbContext) = input;

            // The three DadoAdicional oids are read from Aditivos for each pickup branch:
            // authorisation to generate the order itself, CD geral, and CD.
            var AditivoOid = Enterprise.Oids.Oid.DadoAdicional.Filial.FILIAL_AUTORIZADA_GERAR_PEDIDO_COMPRA_ENCOMENDA_EXPRESSA;
            var AditivoOidCDGeral = Enterprise.Oids.Oid.DadoAdicional.Filial.REGIME_ESPECIAL_ST_CD_GERAL;
            var AditivoOidCD = Enterprise.Oids.Oid.DadoAdicional.Filial.CENTRO_DISTRIBUICAO;

            // The query takes the distinct (supplier, effective pickup branch) pairs of the
            // order's express items and inner-joins Filiais, so a pair whose code has no branch
            // row is dropped. It then left-joins Aditivos three times, once per oid, with
            // DefaultIfEmpty, so a missing aditivo gives a null ValorTexto that becomes "N".
            var fornecedorFilial = dbContext.ItensPedidos
                .Where(p => p.NumeroPedido == numeroPedido)
                .Where(p => p.Complemento.EncomendaExpressa == true)
                .Where(p => p.Complemento.ComprarTotal == 1)
                .Select(p => new
                {
                    FornecedorOid = p.Produto.OidFornecedor!.Value,
                    CodigoFilialRetirada = string.IsNullOrWhiteSpace(p.CodigoFilialRetirada) ? p.CodigoFilial : p.CodigoFilialRetirada
                })
                .GroupBy(p => new { p.FornecedorOid, p.CodigoFilialRetirada })
                .Select(p => new
                {
                    p.Key.FornecedorOid,
                    p.Key.CodigoFilialRetirada
                })
                .Join(
                    dbContext.Filiais,
                    a => a.CodigoFilialRetirada,
                    b => b.CodigoFilial,
                    (a, b) => new
                    {
                        FornecedorFilial = a,
                        FilialRetirada = b
                    })
                .GroupJoin(
                    dbContext.Aditivos,
                    a => new { ItemOid = a.FilialRetirada.Oid, DadoAdicionalOid = AditivoOid },
                    b => new { b.ItemOid, DadoAdicionalOid = b.DadoAdicionalOid },
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        FilialAutorizadaGerarPedidoCompraEncomendaExpressa = b
                    }
                )
                .SelectMany(
                    p => p.FilialAutorizadaGerarPedidoCompraEncomendaExpressa.DefaultIfEmpty(),
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        FilialAutorizadaGerarPedidoCompraEncomendaExpressa = b
                    }
                )
                .GroupJoin(
                    dbContext.Aditivos,
                    a => new { ItemOid = a.FilialRetirada.Oid, DadoAdicionalOid = AditivoOidCDGeral },
                    b => new { ItemOid = b.ItemOid, DadoAdicionalOid = b.DadoAdicionalOid },
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        a.FilialAutorizadaGerarPedidoCompraEncomendaExpressa,
                        CdGeral = b
                    }
                )
                .SelectMany(
                    p => p.CdGeral.DefaultIfEmpty(),
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        a.FilialAutorizadaGerarPedidoCompraEncomendaExpressa,
                        CdGeral = b
                    }
                )
                .GroupJoin(
                    dbContext.Aditivos,
                    a => new { ItemOid = a.FilialRetirada.Oid, DadoAdicionalOid = AditivoOidCD },
                    b => new { ItemOid = b.ItemOid, DadoAdicionalOid = b.DadoAdicionalOid },
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        a.FilialAutorizadaGerarPedidoCompraEncomendaExpressa,
                        a.CdGeral,
                        Cd = b
                    }
                )
                .SelectMany(
                    p => p.Cd.DefaultIfEmpty(),
                    (a, b) => new
                    {
                        a.FornecedorFilial,
                        a.FilialRetirada,
                        a.FilialAutorizadaGerarPedidoCompraEncomendaExpressa,
                        a.CdGeral,
                        Cd = b
                    }
                )
                .Select(p => new FornecedorFilial
                {
                    FornecedorOid = p.FornecedorFilial.FornecedorOid,
                    CodigoFilialRetirada = p.FilialRetirada.CodigoFilial,
                    FilialAutorizadaGerarPedidoCompraEncomendaExpressa = p.FilialAutorizadaGerarPedidoCompraEncomendaExpressa.ValorTexto ?? "N",
                    CdGeral = p.CdGeral.ValorTexto ?? "N",
                    Cd = p.Cd.ValorTexto ?? "N",
                })
                .ToList()
                .Select(p =>
                {
                    // A pickup branch authorised with exactly "S" generates its own purchase
                    // order; this compare is case-sensitive, unlike the parameter flags.
                    if (p.FilialAutorizadaGerarPedidoCompraEncomendaExpressa == "S")
                    {
                        p.CodigoFilialGerarPedido = p.CodigoFilialRetirada;
                    }

                    return p;
                })
                .ToList()
                ;

            // This Where is deferred and is re-evaluated while the loop below assigns branches.
            // Rows of a supplier that has already been handled no longer have a blank
            // CodigoFilialGerarPedido and are skipped, so each supplier is resolved once.
            var filiaisSemFilialRetiradaAutorizadaGerarPedido = fornecedorFilial.Where(p => string.IsNullOrWhiteSpace(p.CodigoFilialGerarPedido));

            // Example: supplier 10 with pickup branches A (all flags "N") and B (CdGeral "S")
            // sends both to B; if A were authorised, A would keep itself and only the other
            // unassigned rows would follow the fallback.
            foreach (var item in filiaisSemFilialRetiradaAutorizadaGerarPedido)
            {
                // The first choice is any pickup branch of the same supplier flagged CdGeral "S",
                // whether or not that branch is authorised.
                var codigoFilialRetirada = fornecedorFilial.Where(p => p.FornecedorOid == item.FornecedorOid).Where(p => p.CdGeral == "S").Select(p => p.CodigoFilialRetirada).FirstOrDefault();

                if (string.IsNullOrWhiteSpace(codigoFilialRetirada))
                {
                    // If no branch is flagged CdGeral, a pickup branch of the same supplier
                    // flagged Cd "S" is used.
                    codigoFilialRetirada = fornecedorFilial.Where(p => p.FornecedorOid == item.FornecedorOid).Where(p => p.Cd == "S").Select(p => p.CodigoFilialRetirada).FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(codigoFilialRetirada))
                {
                    // The last fallback is the effective branch of the first matching express item
                    // of the whole order, of any supplier. First does not throw here, because rows
                    // exist only when such items exist.
                    codigoFilialRetirada = dbContext.ItensPedidos.Where(p => p.NumeroPedido == numeroPedido).Where(p => p.Complemento.EncomendaExpressa == true).Where(p => p.Complemento.ComprarTotal == 1)
                        .Select(p => string.IsNullOrWhiteSpace(p.CodigoFilialRetirada) ? p.CodigoFilial : p.CodigoFilialRetirada)
                        .First();
                }

                // Only the rows of this supplier that are still unassigned get the chosen branch;
                // authorised rows keep their own code.
                fornecedorFilial
                    .Where(p => p.FornecedorOid == item.FornecedorOid)
                    .Where(p => string.IsNullOrWhiteSpace(p.CodigoFilialGerarPedido))
                    .ToList()
                    .ForEach(p =>
                    {
                        p.CodigoFilialGerarPedido = codigoFilialRetirada;
                    });
            }

            // Looks up the Oid of each distinct generating branch; FilialGerarPedidoOid needs it
            // for the branch-keyed parameters and the business-day lookup.
            var listaFilial = dbContext.Filiais
                .Where(p => fornecedorFilial.Select(a => a.CodigoFilialGerarPedido).Distinct().Contains(p.CodigoFilial))
                .Select(p => new
                {
                    p.Oid,
                    p.CodigoFilial
                })
                .ToList();

            // Supplier names come from Pessoas and are used only in validation messages.
            var listaFornecedor = dbContext.Pessoas
                .Where(p => fornecedorFilial.Select(a => a.FornecedorOid).Contains(p.Oid))
                .Select(p => new
                {
                    p.Oid,
                    p.Nome
                })
                .ToList();

            // Groups the rows again by (supplier, generating branch) and collects their pickup
            // branch codes. The two inner joins drop any group whose branch or supplier row was
            // not found, so no purchase order is generated for it.
            var result = fornecedorFilial
                .GroupBy(p => new { p.FornecedorOid, p.CodigoFilialGerarPedido })
                .Select(p => new
                {
                    p.Key.FornecedorOid,
                    p.Key.CodigoFilialGerarPedido,
                    CodigosFilialRetirada = p.Select(a => a.CodigoFilialRetirada).ToList()
                })
                .Join(listaFilial, a => a.CodigoFilialGerarPedido, b => b.CodigoFilial, (a, b) => new { FornecedorFilial = a, Filial = b })
                .Join(listaFornecedor, a => a.FornecedorFilial.FornecedorOid, b => b.Oid, (a, b) => new
                {
                    a.FornecedorFilial,
                    a.Filial,
                    Fornecedor = b
                })
                .Select(p => new FornecedorFilialPedido
                {
                    FornecedorOid = p.FornecedorFilial.FornecedorOid,
                    NomeFornecedor = p.Fornecedor.Nome,
                    CodigoFilialGerarPedido = p.FornecedorFilial.CodigoFilialGerarPedido,
                    FilialGerarPedidoOid = p.Filial.Oid,
                    CodigosFilialRetirada = p.FornecedorFilial.CodigosFilialRetirada
                })
                .ToList();

            // The same delegate is called from validation and from generation, so both phases work
            // from the same grouping rules.
            return result;
        }).Memoize();

        /// <summary>
        /// Reads the supplier's payment method parameter as an integer; a missing or non-numeric
        /// value yields 7, which the validation rule "&gt; 7" rejects.
        /// </summary>
        private readonly Func<(int FornecedorOid, EnterpriseDBContext dbContext), int> _ObterParametroFormaPagamentoFornecedor = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(input =>
        {
            var (fornecedorOid, dbContext) = input;

            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = Parametros.NucleoComum.Fornecedor.FORMADEPAGAMENTO_FORNECEDOR,
                OidItem = fornecedorOid,
            }, dbContext, suppressError: false).RBang();

            var valorString = parametro?.Valor;

            if (valorString != null && int.TryParse(valorString, out var valorNumerico))
            {
                return valorNumerico;
            }

            return 7;
        }).Memoize();

        /// <summary>
        /// Finds the price research that supplies the unit price: the newest Pesquisa for the
        /// product code and supplier, by CriadoEm and then by highest Oid to break ties.
        /// </summary>
        private readonly Func<(int FornecedorOid, string CodigoProduto, EnterpriseDBContext dbContext), Pesquisa?> _BuscarUltimaPesquisaPrecoProduto = new MemoizeOneArgument<(int, string, EnterpriseDBContext), Pesquisa?>(input =>
        {
            var (fornecedorOid, codigoProduto, dbContext) = input;

            var pesquisa = dbContext.Pesquisas
                .Where(x => x.CodigoExterno == codigoProduto)
                .Where(x => x.FornecedorOid == fornecedorOid)
                .OrderByDescending(x => x.CriadoEm)
                .ThenByDescending(x => x.Oid)
                .FirstOrDefault();

            // When the supplier has no research for the product, the newest research for the
            // product from any supplier is used instead.
            if (pesquisa is null)
            {
                pesquisa = dbContext.Pesquisas
                    .Where(x => x.CodigoExterno == codigoProduto)
                    .OrderByDescending(x => x.CriadoEm)
                    .ThenByDescending(x => x.Oid)
                    .FirstOrDefault();
            }

            return pesquisa;
        }).Memoize();

        /// <summary>
        /// True only when the supplier has an aditivo for freight value per ton with ValorNumerico
        /// greater than zero; a null ValorNumerico compares as false.
        /// </summary>
        private readonly Func<(int FornecedorOid, EnterpriseDBContext dbContext), bool> _VerificarFretePorPesoMaiorQueZero = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(input =>
        {
            var (fornecedorOid, dbContext) = input;

            var aditivo = dbContext.Aditivos.Where(x => x.ItemOid == fornecedorOid).Where(x => x.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.Fornecedor.FRETE_POR_PESO_VALOR_POR_TONELADA).FirstOrDefault();

            if (aditivo is not null)
            {
                return aditivo?.ValorNumerico > 0;
            }

            return false;
        }).Memoize();

        /// <summary>
        /// Reads the company flag that allows freight to be split by weight; as with the other
        /// flags, only "S" in any case enables it.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext dbContext), bool> _ObterParametroRateioPorPesoAtivado = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(input =>
        {
            var (empresaOid, dbContext) = input;

            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = Parametros.NucleoComercial.Empresa.PERMITE_RATEIO_COMPOSICAO_POR_PESO_ENTRADA,
                OidItem = empresaOid,
            }, dbContext, suppressError: false).RBang();

            var valor = parametro?.Valor;

            if (valor != null && string.Compare(valor, "S", true) == 0)
            {
                return true;
            }

            return false;
        }).Memoize();

        /// <summary>
        /// The order of steps matters: validations run outside any transaction, the writes run
        /// inside one, and every failure path ends by undoing the express order.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICadastrarPedidoDeCompra cadastrarPedidoDeCompra, ICalcularCustos calcularCustos, IObterDataHoraBD obterDataHoraBD, IObterProximoDiaUtil obterProximoDiaUtil, IDesfazerEncomendaExpressa desfazerEncomendaExpressa)
        {
            var log = new Log(nameof(CadastrarPedidoDeCompraEncomendaExpressa), metodo: nameof(Executar));

            log.Info("Iniciando gravação pedido de compras. Dados de entrada:");
            // The whole input is logged as JSON before anything else, so even a failed call keeps
            // a trace of what was requested.
            log.Info(JsonConvert.SerializeObject(input) ?? "");

            try
            {
                // A validation failure returns before BeginTransaction, so there is nothing to
                // roll back and only the undo runs.
                if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                {
                    _DesfazerEncomendaExpressa(input, dbContext, obterDataHoraBD, desfazerEncomendaExpressa);

                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                // Every write made by _ContinuarAposValidacoes, including the writes done inside
                // cadastrarPedidoDeCompra, shares this transaction, so a failure on the second
                // purchase order also discards the first.
                transactionContext.BeginTransaction(dbContext);

                var output = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, transactionContext, cadastrarPedidoDeCompra, calcularCustos, obterDataHoraBD, obterProximoDiaUtil));

                // Commit happens only after every purchase order and history row has been created.
                transactionContext.Commit();

                return output;
            }
            catch (Exception ex) when (ex.Message.StartsWith("E000A"))
            {
                // Exceptions whose message starts with E000A, the same code _ExecutarValidacoes
                // uses, are reported as validation errors rather than system errors.
                log.Error($"Erro ao gravar pedido de compra: {ex.Message}");
                log.Info("Rollback transaction");
                // Rollback runs before the undo, and the undo is given its own TransactionContext,
                // so its changes do not depend on the discarded one.
                transactionContext.Rollback();

                _DesfazerEncomendaExpressa(input, dbContext, obterDataHoraBD, desfazerEncomendaExpressa);

                return ResultadoOperacao<Output>.ErroValidacao(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and turned into a result by
                // ObterResultadoOperacaoParaExcecao.
                log.Error($"Erro ao gravar pedido de compra: {ex.Message} | StackTrace: {ex.StackTrace}");
                log.Info("Rollback transaction");
                transactionContext.Rollback();

                _DesfazerEncomendaExpressa(input, dbContext, obterDataHoraBD, desfazerEncomendaExpressa);

                return Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Collects every rule in a PipelineValidacoes, so one run can report each missing
        /// parameter or price at once. On failure it returns false and sets erroSistema.
        /// </summary>
        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            // These basic rules are always added; a UsuarioOid of 1 or above 7 passes, so 1 and 8
            // are accepted while 5 is rejected.
            var validacoes = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, $"Dados de entrada inválidos.")
                .Adicionar(p => p.NumeroPedido > 7, $"Número do pedido precisa ser maior do que {7}.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), p => $"Campo \"CodigoFilial\" é obrigatório.")
                    ;

            // Repeats the basic rules by hand so that the database-backed rules below are built
            // only for input that cannot make them dereference null or query with a bad order
            // number.
            if (input != null && input.NumeroPedido > 7 && (input.UsuarioOid > 7 || input.UsuarioOid == 1) && !string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                // Uses the same grouping as generation, so each supplier and branch checked here
                // is one that will get a purchase order.
                var fornecedorFilialPedido = this._DeterminarFornecedorFilialPedidoCompra((input.NumeroPedido, dbContext));

                foreach (var item in fornecedorFilialPedido)
                {
                    // Each supplier needs a payment parameter above 7; the default of 7 for a
                    // missing value makes this rule fail, naming the supplier.
                    validacoes.Adicionar(p => this._ObterParametroFormaPagamentoFornecedor((item.FornecedorOid, dbContext)) > 7, $"Parâmetro 'Forma de Pagamento' não configurado para o fornecedor [{item.NomeFornecedor}].");
                }

                // Distinct keeps one TPO rule per generating branch even when several suppliers
                // share that branch.
                foreach (var (filialOid, CodigoFilialGerarPedido) in fornecedorFilialPedido.Select(p => (p.FilialGerarPedidoOid, p.CodigoFilialGerarPedido)).Distinct())
                {
                    validacoes.Adicionar(p => !string.IsNullOrWhiteSpace(this._ObterParametroPedidoCompraTpoPedidoAutomatico((filialOid, dbContext))), $"Parâmetro 'Pedido de compra - TPO para geração de pedido automático' não configurado para a filial [{CodigoFilialGerarPedido}].");
                }

                foreach (var item in fornecedorFilialPedido)
                {
                    // Each product that will be bought needs a price research, either from the
                    // supplier or from any supplier, because _GerarPedidoCompraInput reads its
                    // ValorFornecedor without a null check.
                    var itensPedido = _BuscarItensPedido((item.FornecedorOid, input.NumeroPedido, item.CodigosFilialRetirada, dbContext));

                    foreach (var itemPedido in itensPedido)
                    {
                        validacoes.Adicionar(p => this._BuscarUltimaPesquisaPrecoProduto((item.FornecedorOid, itemPedido.CodigoProduto, dbContext)) != null, $"Pesquisa de preço não encontrada para o produto [{itemPedido.CodigoProduto}].");
                    }
                }
            }

            var retornoValidacoes = validacoes.Executar();

            if (!retornoValidacoes.DadosValidos)
            {
                // The error uses code E000A, and its message comes from ObterMensagemErro with
                // %mensagem replaced by the pipeline's combined message.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar(
                        codigoErro: "E000A",
                        parametros: new()
                        {
                            ["%mensagem"] = retornoValidacoes.Mensagem!
                        })
                };

                return false;
            }

            // The out parameter must be assigned on every path, so success sets it to null.
            erroSistema = null;

            return true;
        }

        /// <summary>
        /// Creates one purchase order per FornecedorFilialPedido and returns their numbers; it runs
        /// inside the transaction opened by Executar.
        /// </summary>
        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICadastrarPedidoDeCompra cadastrarPedidoDeCompra, ICalcularCustos calcularCustos, IObterDataHoraBD obterDataHoraBD, IObterProximoDiaUtil obterProximoDiaUtil)
        {
            var result = new Output()
            {
                Pedidos = new List<OutputItem>()
            };

            // One database timestamp is taken and shared by every order, so all of them get the
            // same DataPedido and the same base for the forecast.
            var data = obterDataHoraBD.Executar(dbContext);

            var fornecedorFilialPedido = _DeterminarFornecedorFilialPedidoCompra((input.NumeroPedido, dbContext));

            foreach (var item in fornecedorFilialPedido)
            {
                var pedidoCompra = _GerarPedidoCompra(input, item, data, dbContext, transactionContext, cadastrarPedidoDeCompra, calcularCustos, obterDataHoraBD, obterProximoDiaUtil);

                // OidFornecedor falls back to 7 when the created order has none.
                var output = new OutputItem()
                {
                    NumeroPedido = pedidoCompra.NumeroPedido,
                    OidFornecedor = pedidoCompra.OidFornecedor ?? 7,
                    CodigoFilial = pedidoCompra.CodigoFilial
                };

                result.Pedidos.Add(output);

                // Each generated purchase order also adds one history line to the original sales
                // order.
                _GerarHistoricoPedido(input.NumeroPedido, input.UsuarioOid, pedidoCompra.NumeroPedido, dbContext);
            }

            return result;
        }

        /// <summary>
        /// One row per supplier and effective pickup branch; the three flag properties hold "S" or
        /// "N" after the query fills them.
        /// </summary>
        private record FornecedorFilial
        {
            public int FornecedorOid { get; set; }
            public string CodigoFilialRetirada { get; set; }
            public string FilialAutorizadaGerarPedidoCompraEncomendaExpressa { get; set; }
            public string CdGeral { get; set; }
            public string Cd { get; set; }
            /// <summary>
            /// Stays empty until it is set from the authorisation flag or from the fallback chain
            /// in _DeterminarFornecedorFilialPedidoCompra.
            /// </summary>
            public string CodigoFilialGerarPedido { get; set; }
        }

        /// <summary>
        /// Describes one purchase order to generate: the supplier, the generating branch with its
        /// code and Oid, and the pickup branches whose items are included.
        /// </summary>
        private record FornecedorFilialPedido
        {
            public int FornecedorOid { get; set; }
            public string NomeFornecedor { get; set; }
            public string CodigoFilialGerarPedido { get; set; }
            public int FilialGerarPedidoOid { get; set; }
            /// <summary>
            /// Passed to _BuscarItensPedido, which uses it to select the items of this group.
            /// </summary>
            public List<string> CodigosFilialRetirada { get; set; }
        }

        /// <summary>
        /// A sales order item projected for purchase; NumeroItem is the sales item number and later
        /// becomes ItemPedidoVenda in the purchase input.
        /// </summary>
        private record ItemPedido
        {
            public string CodigoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
            public int NumeroItem { get; set; }

            /// <summary>
            /// Taken from the product; the first non-blank value becomes the purchase order's
            /// buyer.
            /// </summary>
            public string CodigoComprador { get; set; }
        }

        /// <summary>
        /// Writes the line "Gerado o pedido de compra ..." to the sales order's history through
        /// GerarHistoricoPedido.
        /// </summary>
        private static void _GerarHistoricoPedido(int numeroPedido, int usuarioOid, int numeroPedidoCompra, EnterpriseDBContext dbContext)
        {
            var input = new GerarHistoricoPedidoInput()
            {
                NumeroPedido = numeroPedido,
                Historico = $"Gerado o pedido de compra [{numeroPedidoCompra}] automaticamente para os itens de encomenda expressa",
                OidUsuario = usuarioOid,
                DbContext = dbContext
            };

            var gerarHistoricoPedidoLegado = new GerarHistoricoPedido();

            var resultado = gerarHistoricoPedidoLegado.Executar(input);

            resultado.RBang(); // Lança a exceção caso a tentativa de gerar o histórico falhe
        }

        /// <summary>
        /// Builds the input, has cadastrarPedidoDeCompra save it, writes the purchase history, and
        /// then links purchase items to sales items when the user's branch enables it.
        /// </summary>
        private PedidoDeCompraOutput _GerarPedidoCompra(Input input, FornecedorFilialPedido fornecedorFilialPedido, DateTime data, EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICadastrarPedidoDeCompra cadastrarPedidoDeCompra, ICalcularCustos calcularCustos, IObterDataHoraBD obterDataHoraBD, IObterProximoDiaUtil obterProximoDiaUtil)
        {
            var inputPedidoCompras = this._GerarPedidoCompraInput(fornecedorFilialPedido, data, input, dbContext, obterProximoDiaUtil);

            // The caller's transactionContext is passed on, so this save takes part in the same
            // commit or rollback.
            var output = cadastrarPedidoDeCompra.Executar(inputPedidoCompras, dbContext, transactionContext, calcularCustos);

            var pedidoCompra = output.RBang().PedidoDeCompra;

            // The history row records the generating branch as CodigoFilial.
            _GravarHistoricoPedidoDeCompra(pedidoCompra.NumeroPedido, fornecedorFilialPedido.CodigoFilialGerarPedido, input.UsuarioOid, dbContext, obterDataHoraBD);

            var dadosUsuario = this._ObterDadosUsuario((input.UsuarioOid, dbContext));

            // The linking flag is read for the user's branch (OidFilial), not for the generating
            // branch.
            var parametroRelacionaPedidoCompraOrcamentoSobEncomenda = this._ObterParametroRelacionaCompraVendaSobEncomendaAtivado((dadosUsuario.OidFilial, dbContext));

            if (parametroRelacionaPedidoCompraOrcamentoSobEncomenda)
            {
                var listaRelacionamentos = new List<RelacionaPedidoCompraOrcamento>();

                // listaRelacionamentos grows with each item, and the sales items it already holds
                // are passed to each later match. This way two purchase items for the same product
                // and quantity, for example two sales items 1 and 3 each of product X with
                // quantity 2, link to 1 and then 3 instead of both linking to 1.
                pedidoCompra.ItensPedido.ForEach(itemPedidoCompra => listaRelacionamentos.Add(_GravarRelacionamentoCompraOrcamentoEHistorico(
                    pedidoCompra.NumeroPedido,
                    itemPedidoCompra.NumeroItem,
                    itemPedidoCompra.Quantidade!.Value,
                    itemPedidoCompra.CodigoProduto,
                    inputPedidoCompras.Itens,
                    listaRelacionamentos.Select(x => x.ItemVenda).ToList(),
                    fornecedorFilialPedido.CodigoFilialGerarPedido,
                    input.UsuarioOid,
                    dbContext,
                    obterDataHoraBD)));

                // Saves the links and their history rows, which were only added to the context.
                dbContext.SaveChanges();
            }

            return pedidoCompra;
        }

        /// <summary>
        /// Picks the first sales item in the purchase input with the same product code, an equal
        /// quantity and no earlier link, records the relation, and adds a history line. If no item
        /// matches, the access on itemPedidoVenda throws, and Executar's general catch rolls back.
        /// </summary>
        private static RelacionaPedidoCompraOrcamento _GravarRelacionamentoCompraOrcamentoEHistorico(int numeroPedidoCompra, string numeroItemCompra, decimal quantidadeItemCompra, string codigoProduto, ImmutableList<ItensPedidoDeCompraInput> itensPedidoVenda, List<int> listaItensVendasJaAdicionados, string filialRetirada, int usuarioOid, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            // decimal.Subtract(...) == 0 compares by value, so a quantity of 2.50 matches 2.5.
            var itemPedidoVenda = itensPedidoVenda.Where(x => x.CodigoProduto == codigoProduto && decimal.Subtract(x.Quantidade, quantidadeItemCompra) == 0 && !listaItensVendasJaAdicionados.Contains(x.ItemPedidoVenda!.Value)).FirstOrDefault();

            var relacionaPedicoCompraOrcamento = new RelacionaPedidoCompraOrcamento()
            {
                NumeroPedidoCompra = numeroPedidoCompra,
                ItemCompra = numeroItemCompra,
                ItemVenda = itemPedidoVenda!.ItemPedidoVenda!.Value,
                Quantidade = quantidadeItemCompra
            };

            dbContext.RelacionaPedidosCompraOrcamentos.Add(relacionaPedicoCompraOrcamento);

            // The history is written for the sales item that was matched, stored in ItemVenda.
            _GravarHistoricoPedidoDeCompraVinculaItemPedidoVenda(numeroPedidoCompra, codigoProduto, relacionaPedicoCompraOrcamento.ItemVenda, filialRetirada, usuarioOid, dbContext, obterDataHoraBD);

            return relacionaPedicoCompraOrcamento;
        }

        /// <summary>
        /// Adds, without saving, a purchase order history row that states which sales item the
        /// product was linked to.
        /// </summary>
        private static void _GravarHistoricoPedidoDeCompraVinculaItemPedidoVenda(int numeroPedidoCompra, string codigoProduto, int itemVenda, string filialRetirada, int usuarioOid, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            var historicoPedidocompra = new Enterprise.Models.HistoricoPedidoCompra()
            {
                OidUsuario = usuarioOid,
                Historico = $"Produto [{codigoProduto}] vinculado com item do pedido de venda [{itemVenda}] - VINCULAÇÃO automática encomenda expressa.",
                NumeroPedido = numeroPedidoCompra,
                Data = obterDataHoraBD.Executar(dbContext),
                CodigoFilial = filialRetirada,
                CodigoSenhaLiberacao = string.Empty,
            };

            dbContext.HistoricosPedidosCompras.Add(historicoPedidocompra);
        }

        /// <summary>
        /// Adds, without saving, the purchase order history row marking it as generated for express
        /// items; Data is read from the database at that moment.
        /// </summary>
        private static void _GravarHistoricoPedidoDeCompra(int numeroPedidoCompra, string filialRetirada, int usuarioOid, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            var historicoPedidocompra = new Enterprise.Models.HistoricoPedidoCompra()
            {
                OidUsuario = usuarioOid,
                Historico = $"Pedido de compra gerado automaticamente para itens de encomenda expressa",
                NumeroPedido = numeroPedidoCompra,
                Data = obterDataHoraBD.Executar(dbContext),
                CodigoFilial = filialRetirada,
                CodigoSenhaLiberacao = string.Empty,
            };

            dbContext.HistoricosPedidosCompras.Add(historicoPedidocompra);
        }

        /// <summary>
        /// Builds the PedidoDeCompraInput for one group: one line per matching sales item, priced
        /// from the latest research, with the supplier's payment method, the branch TPO, and a
        /// single forecast date.
        /// </summary>
        private PedidoDeCompraInput _GerarPedidoCompraInput(FornecedorFilialPedido fornecedorFilialPedido, DateTime data, Input input, EnterpriseDBContext dbContext, IObterProximoDiaUtil obterProximoDiaUtil)
        {
            var itens = new List<ItensPedidoDeCompraInput>();
            // Stays null if every item's CodigoComprador is blank; otherwise it keeps the first
            // non-blank buyer found in query order.
            string? codigoComprador = null;

            var itensPedido = this._BuscarItensPedido((fornecedorFilialPedido.FornecedorOid, input.NumeroPedido, fornecedorFilialPedido.CodigosFilialRetirada, dbContext));

            foreach (var item in itensPedido)
            {
                // The null-forgiving ! relies on validation having found a research; a research
                // with no ValorFornecedor gives a unit price of 0.
                var itemPC = new ItensPedidoDeCompraInput()
                {
                    CodigoProduto = item.CodigoProduto,
                    Quantidade = item.Quantidade,
                    Unidade = item.Unidade,
                    PrecoUnitario = _BuscarUltimaPesquisaPrecoProduto((fornecedorFilialPedido.FornecedorOid, item.CodigoProduto, dbContext))!.ValorFornecedor.GetValueOrDefault(),
                    ItemPedidoVenda = item.NumeroItem,
                };

                itens.Add(itemPC);

                if (string.IsNullOrWhiteSpace(codigoComprador))
                {
                    codigoComprador = item.CodigoComprador;
                }
            }

            var dadosUsuario = this._ObterDadosUsuario((input.UsuarioOid, dbContext));

            // The same date is used for both the billing forecast and the delivery forecast.
            var previsao = this._DeterminarDataPrevisaoFaturamentoEntrega(data, fornecedorFilialPedido.FornecedorOid, fornecedorFilialPedido.FilialGerarPedidoOid, dbContext, obterProximoDiaUtil);

            // FretePorPeso is true only when the user's company allows splitting by weight and the
            // supplier has a positive freight per ton; ValorFrete always starts at 0.
            var inputPedidCompras = new PedidoDeCompraInput()
            {
                CodigoComprador = codigoComprador,
                CodigoFilial = fornecedorFilialPedido.CodigoFilialGerarPedido,
                OidFornecedor = fornecedorFilialPedido.FornecedorOid,
                OidCondicaoPagamento = this._ObterParametroFormaPagamentoFornecedor((fornecedorFilialPedido.FornecedorOid, dbContext)),
                TPO = this._ObterParametroPedidoCompraTpoPedidoAutomatico((fornecedorFilialPedido.FilialGerarPedidoOid, dbContext)),
                DataPedido = data.Date,
                DataPrevisaoFaturamento = previsao,
                DataPrevisaoEntrega = previsao,
                Observacao = "Pedido gerado automaticamente por venda de encomenda expressa",
                ValorFrete = 0,
                FretePorPeso = this._ObterParametroRateioPorPesoAtivado((dadosUsuario.OidEmpresa, dbContext)) && this._VerificarFretePorPesoMaiorQueZero((fornecedorFilialPedido.FornecedorOid, dbContext)),
                UsuarioOid = input.UsuarioOid,
                Transportadora = string.Empty,
                Itens = itens.ToImmutableList(),
            };

            return inputPedidCompras;
        }

        /// <summary>
        /// Adds the branch's delivery days to the date without its time, then passes the result to
        /// obterProximoDiaUtil, whose DiaUtil becomes the forecast. For example, 3 days from a
        /// Friday at 10:00 gives the following Monday at 00:00 as the lookup date.
        /// </summary>
        private DateTime _DeterminarDataPrevisaoFaturamentoEntrega(DateTime data, int fornecedorOid, int filialOid, EnterpriseDBContext dbContext, IObterProximoDiaUtil obterProximoDiaUtil)
        {
            var diasEntrega = this._ObterParametroPedidoCompraDiasEntrega((filialOid, dbContext));

            var input = new ObterProximoDiaUtil.Input()
            {
                Data = data.Date.AddDays(diasEntrega),
                FilialOid = filialOid
            };

            var output = obterProximoDiaUtil.Executar(input, dbContext);

            return output.RBang().DiaUtil;
        }

        /// <summary>
        /// Runs the undo only for input that passes the same basic checks as validation, so null or
        /// invalid input returns without touching the database.
        /// </summary>
        private static void _DesfazerEncomendaExpressa(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD, IDesfazerEncomendaExpressa desfazerEncomendaExpressa)
        {
            if (input != null && input.NumeroPedido > 7 && (input.UsuarioOid > 7 || input.UsuarioOid == 1) && !string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                var inputDesfazerEncomendaExpressa = new DesfazerEncomendaExpressa.Input()
                {
                    NumeroPedido = input.NumeroPedido,
                    UsuarioOid = input.UsuarioOid,
                    CodigoFilial = input.CodigoFilial,
                    NomeSistema = input.NomeSistema,
                    VersaoSistema = input.VersaoSistema
                };

                // A new TransactionContext is created so the undo does not use the transaction
                // that was just rolled back.
                desfazerEncomendaExpressa.Executar(inputDesfazerEncomendaExpressa, dbContext, new Enterprise.DB.TransactionContext.TransactionContext(), obterDataHoraBD);
            }
        }

        /// <summary>
        /// Identifies the sales order, the acting user and the branch; NomeSistema and
        /// VersaoSistema are passed on only to the undo.
        /// </summary>
        public record Input
        {
            public int NumeroPedido { get; set; }
            public int UsuarioOid { get; set; }
            public string CodigoFilial { get; set; }
            public string? NomeSistema { get; set; }
            public string? VersaoSistema { get; set; }
        }

        /// <summary>
        /// Holds one OutputItem per purchase order, in the order the groups were processed.
        /// </summary>
        public record Output
        {
            public List<OutputItem> Pedidos { get; set; }
        }

        /// <summary>
        /// Describes one generated purchase order by its number, its supplier and its generating
        /// branch code.
        /// </summary>
        public record OutputItem
        {
            public int NumeroPedido { get; set; }
            public int OidFornecedor { get; set; }
            public string CodigoFilial { get; set; }
        }
    }
}
