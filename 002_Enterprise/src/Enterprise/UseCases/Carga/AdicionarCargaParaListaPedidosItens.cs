/*
 * Validates a request that lists pedidos with their item numbers, then records one ItemFaturado
 * per requested item under a newly generated list number, plus one Carga row carrying that same
 * number. Executar opens a transaction and runs _ExecutarValidacoes; only a valid result reaches
 * _ContinuarAposValidacoes, which generates the number, adds the items and the carga, and calls
 * SaveChanges once before the commit. Validation and writing read pedidos, item rows and
 * parameters through delegate fields built with the Memoize helpers, keyed by tuples that include
 * the dbContext. Whether the ADOTAR_MONTAGEM_CARGA_COMPLETA parameter reads "S" switches several
 * checks and decides which filial each new ItemFaturado gets.
 */
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using static Enterprise.Utils.Constantes;
using NucleoComercial = Enterprise.Utils.Parametros.NucleoComercial;
using SistemaVendas = Enterprise.Utils.Parametros.SistemaVendas;

namespace Enterprise.UseCases.Carga
{
    /// <summary>
    /// The only state besides the method parameters is the lookup delegate fields near the end;
    /// they are created with the instance and used by every method that calls them.
    /// </summary>
    public class AdicionarCargaParaListaPedidosItens
    {
        /// <summary>
        /// Builds each validator as a closure over dados, usuarioLogado and dbContext, then hands
        /// them to a PipelineValidacoes in a fixed order and returns its result. Each string
        /// validator yields an empty string when it finds nothing, and otherwise a message listing
        /// the offending Pedido(n).Item(m) entries.
        /// </summary>
        public ResultadoValidacao<AdicionarCargaParaListaPedidosItensInput> _ExecutarValidacoes(AdicionarCargaParaListaPedidosItensInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
        {
            // True only when the parameter's Valor is exactly "S"; a null Resultado or any other
            // value, including "s", counts as off. When the user has no OidEmpresa, 1 is passed as
            // the item oid.
            Func<bool> _ModalidadeCompletaAtiva = () => _BuscarParametro((NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA, usuarioLogado.OidEmpresa ?? 1, dbContext)).Resultado?.Valor == "S";

            // Checks, for each requested pedido, that it exists, has no SituacaoManutencao mark
            // and has SituacaoVenda "2", which the message calls Faturado. A null Pedidos list is
            // treated as empty, and the result is then an empty string.
            Func<string> validar_pedidos = new MemoizeNoArguments<string>(
                () =>
                {
                    var mensagemErro = "";
                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                    {
                        if (_ObterPedido((pedido_to_check.NumeroPedido, dbContext)) == null)
                            mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}) não encontrado, ";

                        else
                        {
                            if (!string.IsNullOrWhiteSpace(_ObterPedido((pedido_to_check.NumeroPedido, dbContext)).SituacaoManutencao))
                                mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}) está em uso no sistema, ";

                            if (_ObterPedido((pedido_to_check.NumeroPedido, dbContext))?.SituacaoVenda != "2")
                                mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}) com situação de venda DIFERENTE de Faturado, ";
                        }
                    }
                    // Messages are joined by ", " and the trailing separator is trimmed. For
                    // missing pedidos 10 and 11 the result is "Pedido(10) não encontrado,
                    // Pedido(11) não encontrado".
                    return mensagemErro.TrimEnd(',', ' ');
                }).Memoize();

            // Checks each requested item number of every pedido that was found; pedidos that were
            // not found are skipped because validar_pedidos reports them. filialAnterior is
            // declared outside the pedido loop, so the filial comparison spans all pedidos in the
            // request, not just one.
            Func<string> validar_itens_pedidos = new MemoizeNoArguments<string>(
                () =>
                {
                    var mensagemErro = "";
                    var filialAnterior = "";
                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                    {
                        var pedido = _ObterPedido((pedido_to_check.NumeroPedido, dbContext));
                        if (pedido != null)
                        {
                            foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            {
                                // An item number absent from ItensPedido is reported and skips
                                // every other item check. This keeps itemPedidoBanco non-null in
                                // the branch below.
                                if (!pedido.ItensPedido.Any(i => i.NumeroItem == item))
                                    mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}) não encontrado, ";
                                else
                                {
                                    var itemPedidoBanco = pedido.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);

                                    // With the full modality off, an item that already has any
                                    // ItemFaturado with NumeroCarga greater than 7 is refused.
                                    // With it on, such items are judged instead by
                                    // validar_regime_especial and
                                    // validar_carga_existente_na_filial_da_carga.
                                    if (_ModalidadeCompletaAtiva() == false && _ObterItensFaturadosPedidoCarga((pedido_to_check.NumeroPedido, dbContext)).Any(c => c.Item == item && c.NumeroCarga > 7))
                                        mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}) já possui carga, ";

                                    // Any ItemFaturado of this item whose SituacaoManutencao is
                                    // "1" blocks it, whatever the modality.
                                    if (_ObterItensFaturadosPedidoCarga((pedido_to_check.NumeroPedido, dbContext)).Where(c => c.Item == item && c.SituacaoManutencao == "1").Count() > 0)
                                        mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}) está em uso na Montagem de Carga/Faturamento, ";

                                    if (itemPedidoBanco.SituacaoFaturamento == 2)
                                        mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}) cancelado, ";

                                    var tipoComponenteTintometrico = itemPedidoBanco.Produto?.Complemento?.TipoComponenteTintometrico;
                                    // A blank tipo passes, and so does "B", which matches the BASE
                                    // message. _AdicionarItemFaturado relies on "B" to extend the
                                    // conferência change to other items with the same IdTinta.
                                    if (!string.IsNullOrWhiteSpace(tipoComponenteTintometrico) && tipoComponenteTintometrico != "B")
                                        mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}) do tipo componente tintométrico deve ser BASE, ";

                                    if (_ModalidadeCompletaAtiva() == false)
                                    {
                                        var filialItem = itemPedidoBanco.CodigoFilialRetirada;
                                        var filialPedido = pedido.Filial;

                                        // The effective filial is the item's CodigoFilialRetirada
                                        // when filled, otherwise the pedido's Filial.
                                        // _AdicionarItemFaturado and validar_reserva_lote derive
                                        // it the same way.
                                        var filialAtual = (!string.IsNullOrWhiteSpace(filialItem) ? filialItem : filialPedido);

                                        // The first item sets the reference. If its effective
                                        // filial is itself empty, the reference stays empty and
                                        // the next item takes over. For effective filiais "01",
                                        // "01", "02", only the third item is reported.
                                        if (filialAnterior == "")
                                        {
                                            filialAnterior = filialAtual;
                                        }
                                        else if (filialAnterior != filialAtual)
                                        {
                                            mensagemErro += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}).FilialRetirada({filialAtual}) possui filial de retirada diferente dos demais itens do pedido, a Carga não poderá ser gerada. ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return mensagemErro.TrimEnd(',', ' ');
                }).Memoize();

            // With the full modality on, FilialDaCarga is required and must pass
            // ValidarFilialDaCargaExiste; with it off, it must be blank. Later validators that
            // return early on a blank FilialDaCarga leave these cases to this check.
            Func<string> validar_filial_da_carga = new MemoizeNoArguments<string>(
                () => _ModalidadeCompletaAtiva() == true
                ? (!string.IsNullOrWhiteSpace(dados.FilialDaCarga)
                    ? (!ValidacoesCargaModalidadeCompleta.ValidarFilialDaCargaExiste(dados.FilialDaCarga, dbContext)
                        ? $"FilialDaCarga [{dados.FilialDaCarga}] não cadastrada."
                        : "")
                    : "FilialDaCarga não foi informada.")
                : (!string.IsNullOrWhiteSpace(dados.FilialDaCarga)
                    ? "FilialDaCarga não deve ser informada quando o parâmetro [Adotar modalidade completa do processo de montagem de carga] estiver desativado."
                    : "")).Memoize();

            Func<string> validar_regime_especial = new MemoizeNoArguments<string>(
                () =>
                {
                    //Caso venha um valor invalido, já deu erro na validação de filial da carga
                    if (_ModalidadeCompletaAtiva() == false || string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                        return "";

                    // _ObterOidFilial yields 0 when no Filiais row has the code, and that 0 is
                    // then used as the parameter's item oid.
                    var oidFilialDaCarga = _ObterOidFilial((dados.FilialDaCarga, dbContext));

                    // The rule below applies only when this per-filial parameter is "S" and
                    // FilialEhCentroDeDistribuicao returns true for the filial of the carga. In
                    // every other case the validator passes.
                    bool utilizaEmissaoAutomaticaNFVenda =
                        (_BuscarParametro(("UTILIZA_EMISSAO_AUTOMATICA_NF_VENDA_APOS_TRANSFERENCIA_CD", oidFilialDaCarga, dbContext)).Resultado?.Valor == "S");

                    if (utilizaEmissaoAutomaticaNFVenda == false)
                        return "";

                    if (ValidacoesCargaModalidadeCompleta.FilialEhCentroDeDistribuicao(oidFilialDaCarga, dbContext) == false)
                        return "";

                    // Collects every requested item that already has an ItemFaturado with
                    // NumeroCarga greater than 7, in any filial. One such item is enough to refuse
                    // the request, and all of them are listed.
                    string itensComCargaUtiliza = "";
                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                        foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            if (_ObterItensFaturadosPedidoCarga((pedido_to_check.NumeroPedido, dbContext)).Any(c => c.Item == item && c.NumeroCarga > 7))
                                itensComCargaUtiliza += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}), ";

                    if (!string.IsNullOrWhiteSpace(itensComCargaUtiliza))
                        return "Não é permitido utilizar esta rota quando os parâmetros [Adotar modalidade completa do processo de montagem de carga], [Utiliza emissão automática de nota fiscal de venda após a transferência do CD] estão ligados e existe carga para o pedido. " +
                            itensComCargaUtiliza.TrimEnd(',', ' ') + ".";

                    return "";
                }).Memoize();

            // Runs whenever FilialDaCarga is filled, which validar_filial_da_carga accepts only
            // with the full modality on. An item is reported when it already has an ItemFaturado
            // in that same filial with NumeroCarga greater than 7, so a carga in another filial
            // does not block it here.
            Func<string> validar_carga_existente_na_filial_da_carga = new MemoizeNoArguments<string>(
                () =>
                {
                    if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                        return "";

                    string itensComCarga = "";

                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                        foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            if (_ObterItensFaturadosPedidoCarga((pedido_to_check.NumeroPedido, dbContext)).Any(c => c.Item == item && c.CodigoFilial == dados.FilialDaCarga && c.NumeroCarga > 7))
                                itensComCarga += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}), ";

                    if (!string.IsNullOrWhiteSpace(itensComCarga))
                        return $"Existem itens que já possuem carga na filial [{dados.FilialDaCarga}]. " + itensComCarga.TrimEnd(',', ' ') + ".";

                    return "";
                }).Memoize();

            // The first found item's tipo from ObterTipoFaturamentoItem becomes the reference for
            // the whole request, and each later item with a different tipo is listed with its
            // tipo. For tipos X, X, Y, only the third item appears. Missing pedidos and items are
            // skipped because earlier validators report them.
            Func<string> validar_tipo_faturamento_unico = new MemoizeNoArguments<string>(
                () =>
                {
                    //Caso venha um valor invalido, já deu erro na validação de filial da carga.
                    if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                        return "";

                    string tipoFaturamentoDaCarga = "";
                    string itensComTipoFaturamentoErrado = "";

                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                    {
                        var pedido = _ObterPedido((pedido_to_check.NumeroPedido, dbContext));
                        if (pedido != null)
                        {
                            foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            {
                                var itemPedido = pedido.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                                if (itemPedido != null)
                                {
                                    string tipoFaturamentoDoItem = ValidacoesCargaModalidadeCompleta.ObterTipoFaturamentoItem(itemPedido);

                                    // If the reference tipo is an empty string, the next item
                                    // replaces it rather than being compared.
                                    if (tipoFaturamentoDaCarga == "")
                                    {
                                        tipoFaturamentoDaCarga = tipoFaturamentoDoItem;
                                    }
                                    else if (tipoFaturamentoDaCarga != tipoFaturamentoDoItem)
                                    {
                                        itensComTipoFaturamentoErrado += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}).TipoFaturamento({tipoFaturamentoDoItem}), ";
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(itensComTipoFaturamentoErrado))
                        return "Existem itens para faturamento direto e transferência juntos. Eles não podem fazer parte da mesma carga. " +
                            itensComTipoFaturamentoErrado.TrimEnd(',', ' ') + ".";

                    return "";
                }).Memoize();

            // Runs only when ValidarReservaLote is true; null counts as false.
            Func<string> validar_reserva_lote = new MemoizeNoArguments<string>(
                () =>
                {
                    if (dados.ValidarReservaLote != true)
                        return "";

                    string itensSemReserva = "";

                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                    {
                        var pedido = _ObterPedido((pedido_to_check.NumeroPedido, dbContext));
                        if (pedido != null)
                        {
                            foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            {
                                var itemPedidoBanco = pedido.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                                if (itemPedidoBanco != null)
                                {
                                    // Reserves are looked up in the same effective filial that the
                                    // other checks use for retirada.
                                    var filialParaReserva = !string.IsNullOrWhiteSpace(itemPedidoBanco.CodigoFilialRetirada) ?
                                        itemPedidoBanco.CodigoFilialRetirada : pedido.Filial;

                                    var itemFilialEstoque = dbContext.ItensFiliaisEstoque
                                        .Where(f => f.CodigoFilial == filialParaReserva && f.CodigoProduto == itemPedidoBanco.CodigoProduto)
                                        .FirstOrDefault();

                                    // Items whose product has no ItensFiliaisEstoque row in that
                                    // filial are skipped, and so are items whose product controls
                                    // neither lote nor validade there.
                                    if (itemFilialEstoque == null)
                                        continue;

                                    if (itemFilialEstoque.ControlaLote != true && itemFilialEstoque.ControlaValidade != true)
                                        continue;

                                    // Sums every reserve row for this filial, product, pedido and
                                    // item, treating a null Quantidade as 0. For an item with
                                    // quantity 10 and reserves of 4 and 5, the total of 9 falls
                                    // short and the item is listed; a total of 10 or more passes.
                                    var totalReservaLote =
                                        dbContext.ReservasLotesProdutos
                                        .Where(r => r.CodigoFilial == filialParaReserva && r.CodigoProduto == itemPedidoBanco.CodigoProduto && r.NumeroPedido == pedido_to_check.NumeroPedido && r.Item == item)
                                        .Sum(r => r.Quantidade ?? 0);

                                    if (totalReservaLote < itemPedidoBanco.Quantidade)
                                        itensSemReserva += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}), ";
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(itensSemReserva))
                        return "Existem itens sem reserva de lote. " + itensSemReserva.TrimEnd(',', ' ') + ".";

                    return "";
                }).Memoize();

            Func<string> validar_aguardando_carga_na_filial_da_carga = new MemoizeNoArguments<string>(
                () =>
                {
                    //Caso venha um valor invalido, já deu erro na validação de filial da carga
                    if (string.IsNullOrWhiteSpace(dados.FilialDaCarga))
                        return "";

                    string itensAguardandoCargaDiferente = "";
                    foreach (var pedido_to_check in dados.Pedidos ?? new List<PedidoCarga_AdicionarCargaParaListaPedidosItensInput>())
                    {
                        var pedido = _ObterPedido((pedido_to_check.NumeroPedido, dbContext));
                        if (pedido != null)
                            foreach (var item in (pedido_to_check.Itens ?? new List<int>()))
                            {
                                var itemPedidoBanco = pedido.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);
                                if (itemPedidoBanco != null)
                                {
                                    // ObterFilialAguardandoCarga receives the item, its pedido and
                                    // every ItemFaturado of that pedido. Any result different from
                                    // FilialDaCarga, including null, puts the item on the list.
                                    var filialAguardandoCarga = ValidacoesCargaModalidadeCompleta.ObterFilialAguardandoCarga(itemPedidoBanco, pedido, _ObterItensFaturadosPedidoCarga((pedido_to_check.NumeroPedido, dbContext)), dbContext);

                                    if (filialAguardandoCarga != dados.FilialDaCarga)
                                        itensAguardandoCargaDiferente += $"Pedido({pedido_to_check.NumeroPedido}).Item({item}), ";
                                }
                            }
                    }

                    if (!string.IsNullOrWhiteSpace(itensAguardandoCargaDiferente))
                        return $"Existem itens que não estão aguardando montagem de carga na filial [{dados.FilialDaCarga}]. " + itensAguardandoCargaDiferente.TrimEnd(',', ' ') + ".";

                    return "";
                }).Memoize();

            // Checks run in the order listed. Predicate entries count as passing when they return
            // true and carry the paired message; string entries supply their own message, which is
            // empty when fine. validar_pedidos and validar_itens_pedidos are each called twice:
            // once to test for a message and once to embed it. A CargaRoteirizador that some
            // ItemFaturado already carries is refused, and a null one skips that check.
            // CodigoTransportadora must be exactly 3 characters and exist in Transportadoras.
            return new PipelineValidacoes<AdicionarCargaParaListaPedidosItensInput>(dados)
                    .Adicionar(a => { return _BuscarParametro((SistemaVendas.Empresa.PERMITE_VENDA_RETIRADA_LOCAL_TRANSFERENCIA, usuarioLogado.OidEmpresa ?? 1, dbContext)).Resultado?.Valor != "S"; }, "Não é permitido utilizar esta rota quando o parâmetro [Permite venda com retirada local e transferência] está ligado.")
                    .Adicionar(a => { return validar_filial_da_carga(); })
                    .Adicionar(a => { return validar_regime_especial(); })
                    .Adicionar(a => { return dados.Pedidos?.Count() > 0; }, $"Obrigatório informar pelo menos um pedido.")
                    .Adicionar(a => { return !dados.CargaRoteirizador.HasValue || !dbContext.ItensFaturados.Any(i => i.CargaRoteirizador == dados.CargaRoteirizador); }, $"CargaRoteirizador [{dados.CargaRoteirizador}] já existente. A carga não poderá ser gerada.")
                    .Adicionar(a => { return string.IsNullOrWhiteSpace(validar_pedidos()) ? "" : "Existe(m) Pedidos inválidos: " + validar_pedidos() + "."; })
                    .Adicionar(a => { return string.IsNullOrWhiteSpace(validar_itens_pedidos()) ? "" : "Existe(m) item(ns) inválido(s) para o(s) pedido(s) informado: " + validar_itens_pedidos() + "."; })
                    .Adicionar(a => { return validar_carga_existente_na_filial_da_carga(); })
                    .Adicionar(a => { return validar_tipo_faturamento_unico(); })
                    .Adicionar(a => { return validar_aguardando_carga_na_filial_da_carga(); })
                    .Adicionar(a => { return validar_reserva_lote(); })
                    .Adicionar(a => { return !string.IsNullOrWhiteSpace(dados.CodigoTransportadora) && dados.CodigoTransportadora.Length == 3; }, $"Obrigatório CodigoTransportadora. Tamanho 3.")
                    .Adicionar(a => { return dbContext.Transportadoras.Where(x => x.CodigoTran == dados.CodigoTransportadora).FirstOrDefault() != null; }, $"Transportadora [{dados.CodigoTransportadora}] não cadastrada.")
                    .Executar();
        }

        /// <summary>
        /// Runs validation and writing inside one transaction from transactionContext. A null dados
        /// becomes an empty input, so the validators read null fields instead of dereferencing a
        /// null request.
        /// </summary>
        public ResultadoOperacao<List<ItemFaturadoAdicionarCargaParaListaPedidosItensOutput>> Executar(AdicionarCargaParaListaPedidosItensInput dados, string enderecoIpApiEnterprise, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                dados ??= new AdicionarCargaParaListaPedidosItensInput();
                transactionContext.BeginTransaction(dbContext);

                //Executa validações comuns
                var resultadoValidacao = _ExecutarValidacoes(dados, usuarioLogado, dbContext);

                // Only a valid result reaches the writer. Otherwise the result has Status ERRO and
                // code E000A, and its text comes from ObterMensagemErro with the pipeline's
                // message passed as %mensagem.
                var resultadoOperacao = resultadoValidacao.DadosValidos ?
                                        _ContinuarAposValidacoes(dados, enderecoIpApiEnterprise, usuarioLogado, dbContext, transactionContext) :
                                        new ResultadoOperacao<List<ItemFaturadoAdicionarCargaParaListaPedidosItensOutput>>()
                                        {
                                            Resultado = null,
                                            Status = StatusOperacao.ERRO,
                                            Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacao.Mensagem } }) }
                                        };

                // Commit runs on both branches; on the invalid branch this class has added nothing
                // to dbContext.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // An exception from validation, writing or SaveChanges rolls the transaction back
                // and is converted by ObterResultadoOperacaoParaExcecao into a ResultadoOperacao.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<List<ItemFaturadoAdicionarCargaParaListaPedidosItensOutput>>.Obter(e);
            }
        }

        /// <summary>
        /// Generates the list number first because both the ItemFaturado rows and the Carga row
        /// carry it. SaveChanges runs once after both are added, so the writes reach the database
        /// together before Executar commits. The output copies each added ItemFaturado field by
        /// field.
        /// </summary>
        public ResultadoOperacao<List<ItemFaturadoAdicionarCargaParaListaPedidosItensOutput>> _ContinuarAposValidacoes(AdicionarCargaParaListaPedidosItensInput dados, string enderecoIpApiEnterprise, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            int numeroLista = _GerarNumeroLista(dbContext);

            var itensFaturados = _AdicionarItemFaturado(dados, numeroLista, enderecoIpApiEnterprise, usuarioLogado, dbContext);

            _AdicionarCarga(dados, numeroLista, dbContext);

            dbContext.SaveChanges();

            return new ResultadoOperacao<List<ItemFaturadoAdicionarCargaParaListaPedidosItensOutput>>()
            {
                Resultado = itensFaturados.Select(item => new ItemFaturadoAdicionarCargaParaListaPedidosItensOutput()
                {
                    Item = item.Item,
                    NumeroPedido = item.NumeroPedido,
                    CodigoFilial = item.CodigoFilial,
                    CodigoProduto = item.CodigoProduto,
                    Usuario = item.Usuario,
                    Estacao = item.Estacao,
                    SituacaoManutencao = item.SituacaoManutencao,
                    NumeroCarga = item.NumeroCarga,
                    Quantidade = item.Quantidade,
                    OrdemEntrega = item.OrdemEntrega,
                    DataReserva = item.DataReserva,
                    DataFaturamento = item.DataFaturamento,
                    DataCancelamento = item.DataCancelamento,
                    UsuarioAlterouSitucaoManutencao = item.UsuarioAlterouSitucaoManutencao,
                    EstacaoAlterouSitucaoManutencao = item.EstacaoAlterouSitucaoManutencao,
                    ProgramaAlterouSitucaoManutencao = item.ProgramaAlterouSitucaoManutencao,
                    DataAlterouSitucaoManutencao = item.DataAlterouSitucaoManutencao,
                    Roteirizador = item.Roteirizador,
                    CargaRoteirizador = item.CargaRoteirizador,
                    ViagemIniciada = item.ViagemIniciada,
                    Carga = item.Carga
                }).ToList(),
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Wraps ObterParametros with the name and item oid from the tuple. Callers read
        /// Resultado?.Valor and compare it with "S".
        /// </summary>
        Func<(string nomeInterno, int oidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametro = new MemoizeOneArgument<(string nomeInterno, int oidItem, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(
            input =>
            {
                ObterParametroInput parametroEntrada = new ObterParametroInput() { NomeInterno = input.nomeInterno, OidItem = input.oidItem };
                return new ObterParametros().Executar(parametroEntrada, input.dbContext, true);
            }).Memoize();

        /// <summary>
        /// Loads a pedido with its items, each item's Complemento, each item's Produto and that
        /// Produto's Complemento. ItensPedido is included twice because each ThenInclude chain
        /// follows a single path. SingleOrDefault returns null when no pedido has the number, a
        /// case validar_pedidos reports, and throws if more than one matches.
        /// </summary>
        Func<(int numeroPedido, EnterpriseDBContext dbContext), Models.Pedido> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Models.Pedido>(
            input =>
            {
                var pedidoBanco = input.dbContext.Pedidos
                    .Include(x => x.ItensPedido)
                    .ThenInclude(i => i.Complemento)
                    .Include(x => x.ItensPedido)
                    .ThenInclude(i => i.Produto)
                    .ThenInclude(p => p.Complemento)
                    .Where(x => x.NumeroPedido == input.numeroPedido)
                    .SingleOrDefault();

                return pedidoBanco;
            }).Memoize();

        /// <summary>
        /// Returns the Oid of the first Filiais row with that code, or 0 when there is none.
        /// </summary>
        Func<(string codigoFilial, EnterpriseDBContext dbContext), int> _ObterOidFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), int>(
            input =>
            {
                return input.dbContext.Filiais.Where(f => f.CodigoFilial == input.codigoFilial).FirstOrDefault()?.Oid ?? 0;
            }).Memoize();

        /// <summary>
        /// Materializes every ItemFaturado of the pedido, in any filial and with any NumeroCarga.
        /// Callers then filter the list by item, filial, NumeroCarga or SituacaoManutencao.
        /// </summary>
        Func<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>> _ObterItensFaturadosPedidoCarga = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), List<ItemFaturado>>(
            input =>
            {
                var itensFaturados = input.dbContext.ItensFaturados.Where(i => i.NumeroPedido == input.numeroPedido).ToList();
                return itensFaturados;
            }).Memoize();

        /// <summary>
        /// Creates one ItemFaturado per requested item under numeroLista, marks the pedido and each
        /// item's Complemento as dispensed from conferência, and writes one history entry per item.
        /// Requires a request that passed validation: Pedidos is iterated without a null check, and
        /// each pedido and item number is expected to exist.
        /// </summary>
        public List<ItemFaturado> _AdicionarItemFaturado(AdicionarCargaParaListaPedidosItensInput dados, int numeroLista, string enderecoIpApiEnterprise, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
        {
            List<ItemFaturado> itensFaturados = new();

            // Read once here rather than per item; it decides the filial written on every new row.
            var _ModalidadeCompletaAtiva = _BuscarParametro((NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA, usuarioLogado.OidEmpresa ?? 1, dbContext)).Resultado?.Valor == "S";

            foreach (var pedido in dados.Pedidos)
            {
                var pedidoBanco = _ObterPedido((pedido.NumeroPedido, dbContext));
                // The pedido-level SituacaoConferencia is an int, so the string constant is
                // parsed. It is set once per pedido, even when the request lists no items for that
                // pedido.
                pedidoBanco.SituacaoConferencia = int.Parse(SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA);

                foreach (var item in (pedido.Itens ?? new List<int>()))
                {
                    var itemPedidoBanco = pedidoBanco.ItensPedido.FirstOrDefault(i => i.NumeroItem == item);

                    // CodigoFilial is FilialDaCarga with the full modality on; otherwise it is the
                    // item's CodigoFilialRetirada when filled, else the pedido's Filial. For
                    // example, with the modality off, a pedido with Filial "010" and an item with
                    // blank retirada gives "010". OrdemEntrega and CargaRoteirizador become 0 when
                    // not given. DataReserva and DataAlterouSitucaoManutencao each come from a
                    // separate ObterDataHoraBD call.
                    var newItemFaturado = new ItemFaturado()
                    {
                        CodigoProduto = itemPedidoBanco.CodigoProduto,
                        CodigoFilial = _ModalidadeCompletaAtiva ? dados.FilialDaCarga : (!string.IsNullOrWhiteSpace(itemPedidoBanco.CodigoFilialRetirada) ? itemPedidoBanco.CodigoFilialRetirada : pedidoBanco.Filial),
                        DataReserva = new ObterDataHoraBD().Executar(dbContext),
                        Item = itemPedidoBanco.NumeroItem,
                        NumeroPedido = pedidoBanco.NumeroPedido,
                        Quantidade = itemPedidoBanco.Quantidade,
                        SituacaoManutencao = "",
                        UsuarioAlterouSitucaoManutencao = usuarioLogado.Nome,
                        EstacaoAlterouSitucaoManutencao = enderecoIpApiEnterprise,
                        ProgramaAlterouSitucaoManutencao = "API Enterprise - POST api/Carga/AdicionarCargaParaListaPedidosItens",
                        DataAlterouSitucaoManutencao = new ObterDataHoraBD().Executar(dbContext),
                        Usuario = usuarioLogado.Nome,
                        Estacao = enderecoIpApiEnterprise,
                        NumeroCarga = numeroLista,
                        OrdemEntrega = pedido.OrdemEntrega ?? 0,
                        CargaRoteirizador = dados.CargaRoteirizador ?? 0,
                    };
                    // Added to the context for the caller's SaveChanges, and to the returned list
                    // for the output mapping.
                    dbContext.ItensFaturados.Add(newItemFaturado);
                    itensFaturados.Add(newItemFaturado);

                    itemPedidoBanco.Complemento.SituacaoConferencia = SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA;

                    // For a product of tipo "B", every item of the same pedido that shares its
                    // Complemento.IdTinta is marked as well, including items not listed in the
                    // request.
                    if (itemPedidoBanco.Produto?.Complemento?.TipoComponenteTintometrico == "B")
                    {
                        pedidoBanco.ItensPedido.Where(i => i.Complemento.IdTinta == itemPedidoBanco.Complemento.IdTinta).ToList()
                            .ForEach(i => i.Complemento.SituacaoConferencia = Constantes.SituacaoConferenciaItem.DISPENSADO_DE_CONFERENCIA);
                    }

                    // The history entry records the pedido's own Filial and the raw
                    // CodigoFilialRetirada, not the filial written on the ItemFaturado.
                    _GerarHistoricoPedido(pedidoBanco.NumeroPedido, numeroLista, newItemFaturado.Item, pedidoBanco.Filial, itemPedidoBanco.CodigoFilialRetirada, newItemFaturado.Roteirizador, usuarioLogado.OidUsuario ?? 0, dbContext);
                }
            }
            return itensFaturados;
        }

        /// <summary>
        /// Adds the Carga that groups the new rows by NumeroLista, with ImprimiuMapaCarga set to
        /// false. It is saved by the caller's SaveChanges, not here.
        /// </summary>
        public void _AdicionarCarga(AdicionarCargaParaListaPedidosItensInput dados, int numeroLista, EnterpriseDBContext dbContext)
        {
            var novaCargaBanco = new Models.Carga()
            {
                NumeroLista = numeroLista,
                CodigoTransportadora = dados.CodigoTransportadora,
                Placa = dados.Placa,
                NomeMotorista = dados.NomeMotorista,
                ImprimiuMapaCarga = false
            };
            dbContext.Cargas.Add(novaCargaBanco);
        }

        /// <summary>
        /// Proposes one past the largest NumeroCarga in ItensFaturados, or 1 when the table is
        /// empty; the Any check keeps Max away from an empty sequence, where it throws for a
        /// non-nullable int. GerarChaveUnica receives the proposal, a key string and a function
        /// that gives the next candidate from the number of tries. With a maximum of 120, the first
        /// candidate is 121, and the function returns 123 when numeroTentativas is 2.
        /// </summary>
        private int _GerarNumeroLista(EnterpriseDBContext dbContext)
        {
            int ultimoNumeroLista = dbContext.ItensFaturados.Any() ?
                dbContext.ItensFaturados.Max(x => x.NumeroCarga) : 0;

            return new GerarChaveUnica().Executar<int>
            (
                (ultimoNumeroLista + 1),
                "##NL##",
                dbContext,
                (valorAtual, numeroTentativas) => ultimoNumeroLista + 1 + numeroTentativas
            );
        }

        /// <summary>
        /// Writes a history line for the pedido recording the carga, item, both filiais,
        /// roteirizador, version and route. Carga anterior is always 0 for this route, and the
        /// entry uses the same dbContext as the rest of the operation.
        /// </summary>
        private void _GerarHistoricoPedido(int numeroPedido, int numeroCarga, int item, string filialPedido, string filialRetirada, int roteirizador, int usuarioOid, EnterpriseDBContext dbContext)
        {
            var gerarHistoricoPedidoInput = new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"MONTAGEM DE CARGA: Carga anterior: 0 - Carga: {numeroCarga} / Item: {item}. " +
                            $"Filial Ped:{filialPedido}. Filial Ret:{filialRetirada} Roteirizador: {roteirizador} - Versão: {ObterVersao.@_()}-[POST - api/Carga/AdicionarCargaParaListaPedidosItens]",
                OidUsuario = usuarioOid,
                DbContext = dbContext
            };
            new GerarHistoricoPedido().Executar(gerarHistoricoPedidoInput).RBang();
        }
    }
}
