/*
 * Records supplier batch lots for the items of an incoming invoice, identified by its order
 * number, inside one transaction. Executar validates the request against the invoice, the filial's
 * lot-controlled stock items and the stored gauge and shade categories, then for each item creates
 * or tops up a lot and spreads its quantity over the invoice lines as lot movements. A history row
 * is written for every lot, and the invoice's lot situation moves from "1" to "4" once lot
 * quantities cover every lot-controlled line. The invoice, user, parameter and category lookups
 * are Func fields built with MemoizeOneArgument, so validation and persistence read them through
 * the same delegates.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LoteProduto
{
    public class CadastrarLotesProdutoNotaEntrada
    {
        private readonly Logging.Log log = new Logging.Log("AAA");
        /// <summary>
        /// Entry point: returns either the created or updated lots grouped by product, or an error
        /// result; exceptions never escape and are turned into a result after rollback.
        /// </summary>
        public ResultadoOperacao<LotesProdutoNotaEntradaOutput> Executar(int numeroOrdem, CadastrarLotesProdutoNotaEntradaInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Widens the command timeout to two minutes for this context, which applies to
                // every query and save issued below, including the per-lot SaveChanges calls.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(2));
                // A null request becomes an empty one so validation reports the missing item list
                // instead of failing on a null reference.
                dados = dados ?? new CadastrarLotesProdutoNotaEntradaInput();

                // The transaction opens before validation, so every SaveChanges in the helpers
                // runs inside it and is undone together by the Rollback in the catch block.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<CadastrarLotesProdutoNotaEntradaInput> validacoes = _ExecutarValidacoes(numeroOrdem, dados, oidUsuario, dbContext);

                // When validation fails nothing is written and the pipeline message is inserted
                // into error E000A through the "%mensagem" placeholder.
                ResultadoOperacao<LotesProdutoNotaEntradaOutput> resultado = validacoes.DadosValidos ? _ContinuarAposValidacoes(numeroOrdem, dados, dbContext, oidUsuario, transactionContext)
                                                                                                     : new ResultadoOperacao<LotesProdutoNotaEntradaOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string,string> { { "%mensagem", validacoes.Mensagem } } ) } };
                // Commit runs on both branches; on the error branch nothing was saved, so it only
                // closes the transaction.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception excecao)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<LotesProdutoNotaEntradaOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Builds one PipelineValidacoes for the whole request: invoice-level rules first, then for
        /// each item its product rules, per-lot field rules, quantity ceilings and per-lot
        /// minimum-sale and category rules, and returns the pipeline's verdict with DadosValidos
        /// and Mensagem.
        /// </summary>
        public ResultadoValidacao<CadastrarLotesProdutoNotaEntradaInput> _ExecutarValidacoes(int numeroOrdem, CadastrarLotesProdutoNotaEntradaInput dados, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // Sums already recorded movement quantities, with null quantities counted as zero; a
            // null or empty list gives zero.
            Func<List<MovimentacaoLoteProduto>, decimal> ObterQuantidadadeLancadaLote = movimentacoesLoteProduto => movimentacoesLoteProduto == null || movimentacoesLoteProduto.Count <= 0 ? decimal.Zero
                                                                                                                                                                                          : movimentacoesLoteProduto.Sum(x => x.Quantidade ?? decimal.Zero);

            // Loads the invoice with its lines, each line's product and product complement, and
            // the invoice complement, which the rules below and the quantity conversion read.
            NotaFiscalEntrada nota = _ObterNota((numeroOrdem, dbContext));

            PipelineValidacoes<CadastrarLotesProdutoNotaEntradaInput> pipeline = new PipelineValidacoes<CadastrarLotesProdutoNotaEntradaInput>(dados).Adicionar(_ => numeroOrdem > 0, $"O numeroOrdem deve ser maior que 0.")
                                                                                                                                                    .Adicionar(_ => nota != null, $"Nota não encontrada para numeroOrdem {numeroOrdem}.")
                                                                                                                                                    .Adicionar(_ => nota.SituacaoLote == "1", $"Nota numeroOrdem {numeroOrdem} não encontra-se 'Aguardando entrada de dados de lote' (SitLote = 1).")
                                                                                                                                                    .Adicionar(_ => !nota.DataCancelamento.HasValue, $"Nota numeroOrdem {numeroOrdem} encontra-se cancelada.")
                                                                                                                                                    .Adicionar(_ => !string.IsNullOrWhiteSpace(nota.IntegracaoEstoque) && _ObterNota((numeroOrdem, dbContext)).IntegracaoEstoque != "0", $"Nota numeroOrdem {numeroOrdem} não está integrada com controle de estoque.")
                                                                                                                                                    .Adicionar(_ => nota.ComplementoNotaFiscalEntrada.FlagCriacao == FlagCriacaoNotaFiscal.CriadoNoTrade || (nota.Atualizado ?? false), $"Nota numeroOrdem {numeroOrdem} não foi confirmada.")
                                                                                                                                                    .Adicionar(_ => nota.TPO.Substring(0, 1) == "1" || (nota.TPO.Substring(0, 1) == "7" && string.IsNullOrWhiteSpace(nota.CodigoFilialTransferencia)), $"Nota numeroOrdem {numeroOrdem} não é uma nota de compra/entrada.")
                                                                                                                                                    .Adicionar(_ => dados.ListaItens != null && dados.ListaItens.Count > 0, $"É necessário informar a lista de itens.");

            // Per-item rules are added only when the list exists; the rule just above already
            // reports a null or empty list.
            dados.ListaItens?.ForEach(item => {
                pipeline.Adicionar(_ => !string.IsNullOrWhiteSpace(item.CodigoProduto), _ => $"É necessário informar o CodigoProduto para o item.")
                        .Adicionar(_ => _ValidarProdutoExisteNota(nota, item.CodigoProduto), _ => $"O produto [{item.CodigoProduto}], não existe na nota de numeroOrdem [{numeroOrdem}].")
                        .Adicionar(_ => _ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)) != null && _ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).Select(x => x.CodigoProduto).Contains(item.CodigoProduto), _ => $"O produto [{item.CodigoProduto}], não controla lote para a filial [{nota.CodigoFilial}].")
                        .Adicionar(_ => item.ListaLotes != null && item.ListaLotes.Count > 0, _ => $"É necessário informar a lista de lotes (produto: {item.CodigoProduto}).");

                item.ListaLotes?.ForEach(lote => {

                    pipeline.Adicionar(_ => !string.IsNullOrWhiteSpace(lote.Lote), _ => $"É necessário informar o Lote (produto: {item.CodigoProduto}).")
                            .Adicionar(_ => lote.QuantidadePrimeiraUnidade > decimal.Zero, _ => $"É necessário informar a QuantidadePrimeiraUnidade maior que 0 (produto: {item.CodigoProduto}).");
                });

                // Two ceilings on the sum of the item's lot quantities, both in the first unit.
                // Example: invoice lines for the product total 100 and recorded movements total
                // 60, so lots summing 40 pass and 41 fail the second rule, while the first only
                // checks against 100.
                pipeline.Adicionar(_ => item.ListaLotes.Sum(x => x.QuantidadePrimeiraUnidade) <= _CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()), _ => $"A soma das QuantidadePrimeiraUnidade dos lotes do produto: [{item.CodigoProduto}] deve ser menor ou igual ao item da nota fiscal.")
                        .Adicionar(_ => item.ListaLotes.Sum(x => x.QuantidadePrimeiraUnidade) <= _CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()) -
                                                                                                ObterQuantidadadeLancadaLote(_ObterMovimentacaoesLoteProdutoNota((nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto), dbContext))), _ => $"A soma das QuantidadePrimeiraUnidade dos lotes do produto: [{item.CodigoProduto}] deve ser menor ou igual a quantidade que falta lançamento no lote ({_CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).ToList()) - ObterQuantidadadeLancadaLote(_ObterMovimentacaoesLoteProdutoNota((nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto), dbContext)))}).");

                item.ListaLotes?.ForEach(lote => {

                    // The minimum-sale rule is skipped when _ObterVendaMinimaProduto yields null;
                    // otherwise the lot quantity must be a multiple of it, as _ValidarVendaMinima
                    // defines.
                    pipeline.Adicionar(_ => !_ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).SingleOrDefault(x => x.CodigoProduto == item.CodigoProduto)).HasValue ||
                                            _ValidarVendaMinima(lote.QuantidadePrimeiraUnidade, _ObterVendaMinimaProduto(_ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).SingleOrDefault(x => x.CodigoProduto == item.CodigoProduto)).Value), _ => $"A QuantidadePrimeiraUnidade informada do produto: {item.CodigoProduto} [{lote.QuantidadePrimeiraUnidade}], deve ser um multiplo da venda mínima do produto.")
                            .Adicionar(_ => !string.IsNullOrWhiteSpace(lote.DescricaoBitola), _ => $"É necessário informar a DescricaoBitola (produto: {item.CodigoProduto}).")
                            .Adicionar(_ => _ValidarDescricaoTonalidadeOuBitola(lote.DescricaoBitola, Oid.Categoria.BITOLA, nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto).Produto.OidFornecedor ?? 0, dbContext, oidUsuario), _ => $"DescricaoBitola (produto: {item.CodigoProduto}) não foi previamente cadastrada.")
                            .Adicionar(_ => !string.IsNullOrWhiteSpace(lote.DescricaoTonalidade), _ => $"É necessário informar a DescricaoTonalidade (produto: {item.CodigoProduto}).")
                            .Adicionar(_ => _ValidarDescricaoTonalidadeOuBitola(lote.DescricaoTonalidade, Oid.Categoria.TONALIDADE, nota.ItensNota.FirstOrDefault(x => x.CodigoProduto == item.CodigoProduto).Produto.OidFornecedor ?? 0, dbContext, oidUsuario), _ => $"DescricaoTonalidade (produto: {item.CodigoProduto}) não foi previamente cadastrada.");
                });
            });

            return pipeline.Executar();
        }

        /// <summary>
        /// True only when a stored category was found and its trimmed name equals the given text
        /// exactly; the given text itself is not trimmed, so surrounding spaces in the request fail
        /// the check.
        /// </summary>
        public bool _ValidarDescricaoTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, int oidFornecedor, EnterpriseDBContext dbContext, int oidUsuario)
        {
            DadosBitolaOuTonalidade dado = _ObterDadosTonalidadeOuBitola(descricaoTonalidadeOuBitola, oidTonalidadeOuBitola, oidFornecedor, dbContext, oidUsuario);

            return dado != null && !string.IsNullOrWhiteSpace(dado.Descricao) ? dado.Descricao?.Trim() == descricaoTonalidadeOuBitola : false;
        }

        /// <summary>
        /// Chooses the lookup from the parameter
        /// DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE of the requesting user's filial:
        /// "S" (after trimming) searches child categories of the gauge or shade root without regard
        /// to supplier; any other value, including null, searches categories classified for the
        /// given supplier.
        /// </summary>
        public DadosBitolaOuTonalidade _ObterDadosTonalidadeOuBitola(string descricaoTonalidadeOuBitola, int oidTonalidadeOuBitola, int oidFornecedor, EnterpriseDBContext dbContext, int oidUsuario)
        {
            string valorDesvincularFornecedorCategoria = _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola((_ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial, dbContext)).Resultado.Valor;

            return valorDesvincularFornecedorCategoria?.Trim() == "S" ? _ObterDadosTonalidadeOuBitolaDescendencia((oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext))
                                                                      : _ObterDadosTonalidadeOuBitolaClassificacao((oidFornecedor, oidTonalidadeOuBitola, descricaoTonalidadeOuBitola, dbContext));
        }

        /// <summary>
        /// The quantity must be at least the minimum and an exact multiple of it. Example with
        /// minimum 4: 12 passes, 10 fails (remainder 2), 2 fails (below 4).
        /// </summary>
        public bool _ValidarVendaMinima(decimal quantidadePrimeiraUnidade, decimal valorVendaMinima)
        {
            return decimal.Compare(quantidadePrimeiraUnidade, valorVendaMinima) >= 0 && quantidadePrimeiraUnidade % valorVendaMinima == decimal.Zero;
        }

        /// <summary>
        /// Sums the lines after converting each to the product's first unit; an empty list gives
        /// zero.
        /// </summary>
        public decimal _CalcularQuantidadeTotalItensNota(List<ItemNotaFiscalEntrada> itens)
        {
            return itens.Aggregate(decimal.Zero, (acc, cur) => acc + _ConverterQuantidadeParaPrimeiraUnidade(cur));
        } 

        /// <summary>
        /// Picks the factor by matching the line's trimmed unit against the product's units.
        /// Example: unit equals Unidade2, Quantidade 3, FatorConversao 10 gives 30; a match on
        /// Unidade1 keeps 3; any other unit uses FatorConversao3.
        /// </summary>
        public decimal _ConverterQuantidadeParaPrimeiraUnidade(ItemNotaFiscalEntrada item)
        {
            return item.Unidade.Trim() == item.Produto.Unidade1.Trim() ? item.Quantidade 
                                                                       : item.Unidade.Trim() == item.Produto.Unidade2.Trim() ? item.Quantidade * item.Produto.FatorConversao 
                                                                                                                             : item.Quantidade * item.Produto.FatorConversao3;
        }

        /// <summary>
        /// Checks the product code against the codes of the invoice lines.
        /// </summary>
        public bool _ValidarProdutoExisteNota(NotaFiscalEntrada nota, string codigoProduto)
        {
            return _ObterListaProdutosNota(nota).Contains(codigoProduto);
        }

        /// <summary>
        /// Runs only after validation passed; processes the items in request order and collects one
        /// output entry per item.
        /// </summary>
        public ResultadoOperacao<LotesProdutoNotaEntradaOutput> _ContinuarAposValidacoes(int numeroOrdem, CadastrarLotesProdutoNotaEntradaInput dados, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
        {
            LotesProdutoNotaEntradaOutput retorno = new LotesProdutoNotaEntradaOutput { LotesProduto = new List<LoteProdutoNotaEntradaOutput>() };
            dados.ListaItens.ForEach(item => {

                retorno.LotesProduto.Add(_CadastrarAtualizarLotesProduto(numeroOrdem, item, dbContext, oidUsuario, transactionContext));
            });
            
            return new ResultadoOperacao<LotesProdutoNotaEntradaOutput> { Resultado = retorno, Status = StatusOperacao.SUCESSO };
        }

        /// <summary>
        /// For one item, resolves the gauge and shade ids, reuses a lot with the same lot code,
        /// shade, gauge, filial and product or creates a new one, records its movements and
        /// history, then tests whether the invoice's lot entry is complete.
        /// </summary>
        private LoteProdutoNotaEntradaOutput _CadastrarAtualizarLotesProduto(int numeroOrdem, ItemCadastrarLotesProdutoNotaEntradaInput item, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
        {
            NotaFiscalEntrada nota = _ObterNota((numeroOrdem, dbContext));
            // Reads the supplier from the first invoice line of the product; validation guaranteed
            // that such a line exists.
            int oidFornecedor = nota.ItensNota.Where(x => x.CodigoProduto == item.CodigoProduto).FirstOrDefault().Produto.OidFornecedor ?? 0;

            LoteProdutoNotaEntradaOutput lotesProdutoOutput = new LoteProdutoNotaEntradaOutput { CodigoProduto = item.CodigoProduto, Lotes = new List<Models.LoteProduto>() };
            item.ListaLotes.ForEach(loteInput => {
                // Oid is read directly because validation already required both descriptions to
                // resolve to stored categories.
                int oidBitola = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoBitola, Oid.Categoria.BITOLA, oidFornecedor, dbContext, oidUsuario).Oid;
                int oidTonalidade = _ObterDadosTonalidadeOuBitola(loteInput.DescricaoTonalidade, Oid.Categoria.TONALIDADE, oidFornecedor, dbContext, oidUsuario).Oid;

                Models.LoteProduto lote = _BuscarLote(loteInput.Lote, oidTonalidade, oidBitola, nota.CodigoFilial, item.CodigoProduto, dbContext);
                // An existing lot gets the new quantity added and its data overwritten; otherwise
                // a new lot with a fresh internal lot number is inserted.
                lote = lote == null ? _CadastrarLoteProduto(nota, loteInput, item.CodigoProduto, oidUsuario, dbContext, oidBitola, oidTonalidade, transactionContext)
                                    : _AtualizarLoteProduto(numeroOrdem, loteInput, oidUsuario, lote, dbContext);

                lotesProdutoOutput.Lotes.Add(lote);

                // The lot is saved before its movements because the movements copy its LoteInterno
                // and NumeroOrdem.
                _GravarAtualizarSaidaLote(nota, lote, loteInput, dbContext);
                _GravarHistoricoLoteProduto(lote, oidUsuario, dbContext);
            });

            // The completeness check runs after every item, so the situation can change to "4" in
            // the middle of a multi-item request.
            nota = _ConferirTodosItensQueContralamLotePossuemLoteCadastrado(lotesProdutoOutput.Lotes, nota, dbContext) ? _AtualizarSituacaoLoteNotaEntrada(nota, dbContext) 
                                                                                                                       : nota;

            return lotesProdutoOutput;
        }

        /// <summary>
        /// Marks the invoice's lot entry as finished by setting SituacaoLote to "4" and saving at
        /// once.
        /// </summary>
        private NotaFiscalEntrada _AtualizarSituacaoLoteNotaEntrada(NotaFiscalEntrada nota, EnterpriseDBContext dbContext)
        {
            nota.SituacaoLote = "4";

            dbContext.Update(nota);
            dbContext.SaveChanges();

            return nota;
        }

        /// <summary>
        /// Compares the first-unit total of the invoice lines whose products control lots in the
        /// filial with the total quantity of all lots whose NumeroOrdem is this invoice; equal
        /// totals mean entry is complete. Example: lines total 100 and lots total 100 gives true,
        /// 90 gives false.
        /// </summary>
        public bool _ConferirTodosItensQueContralamLotePossuemLoteCadastrado(List<Models.LoteProduto> lotes, NotaFiscalEntrada nota, EnterpriseDBContext dbContext)
        {
            List<string> itensFiliaisEstoqueControlamLote = _ObterItensFiliaisEstoqueControlamLoteNota((nota, dbContext)).Select(x => x.CodigoProduto).ToList();

            decimal totalItensControlamLote = _CalcularQuantidadeTotalItensNota(nota.ItensNota.Where(x => itensFiliaisEstoqueControlamLote.Contains(x.CodigoProduto)).ToList());
            // Reads lot quantities from the database, so lots saved earlier in this transaction
            // and in earlier requests are counted; null quantities count as zero.
            decimal totalQuantidadeLote = dbContext.LotesProdutos.Where(x => x.NumeroOrdem == nota.NumeroOrdem).Select(_ => _.Quantidade ?? 0).Sum();

            return totalItensControlamLote - totalQuantidadeLote == 0;
        }

        /// <summary>
        /// Writes one history row per processed lot, stamped with the database clock and the acting
        /// user, after the lot and its movements have been saved.
        /// </summary>
        public void _GravarHistoricoLoteProduto(Models.LoteProduto lote, int oidUsuario, EnterpriseDBContext dbContext)
        {
            HistoricoLoteProduto historicoLoteProduto = new HistoricoLoteProduto { CodigoProduto = lote.CodigoProduto, 
                                                                                   LoteInterno = lote.LoteInterno, 
                                                                                   Historico = $"Inclusão/Alteração em SaidaLote \"{lote.Lote}\" ({lote.CodigoFilial}, {lote.LoteInterno}, {lote.CodigoProduto}, {lote.Quantidade} 1)  [POST: NotaFiscalEntrada/{lote.NumeroOrdem}/Lote]", 
                                                                                   Data = new ObterDataHoraBD().Executar(dbContext),
                                                                                   UsuarioOid = oidUsuario };

            dbContext.Add(historicoLoteProduto);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Spreads the lot's quantity over the invoice lines of its product in Item order, carrying
        /// the unassigned balance from line to line. Example with no prior movements: lot 50, lines
        /// of 30 and 40 give movements of 30 and 20.
        /// </summary>
        public void _GravarAtualizarSaidaLote(NotaFiscalEntrada nota, Models.LoteProduto lote, LoteCadastrarLotesProdutoNotaEntradaInput loteInput, EnterpriseDBContext dbContext)
        {
            List<ItemNotaFiscalEntrada> itens = nota.ItensNota.Where(x => x.CodigoProduto == lote.CodigoProduto).OrderBy(x => x.Item).ToList();
            decimal saldoQuantidadeParaRegistrarSaidaLote = loteInput.QuantidadePrimeiraUnidade;

            itens.ForEach(item => {
                
               // Loads every movement already stored for this filial, invoice, product and line,
               // from any lot, to know how much of the line is covered.
               List<MovimentacaoLoteProduto> saidasLotesExistentes = dbContext.MovimentacoesLotesProdutos.Where(x => x.CodigoFilial == lote.CodigoFilial &&
                                                                                                                    x.NumeroOrdem == lote.NumeroOrdem &&
                                                                                                                    x.CodigoProduto == lote.CodigoProduto &&
                                                                                                                    x.Item == item.Item).ToList();

                // With no balance left nothing more is written; a line with no movements gets a
                // new one; a line whose movements already reach its converted quantity is skipped
                // with the balance unchanged; otherwise this lot's movement on the line is
                // increased, or created if the lot has none there.
                saldoQuantidadeParaRegistrarSaidaLote =  saldoQuantidadeParaRegistrarSaidaLote <= 0 ? 0 :
                                                         saidasLotesExistentes.Count <= 0 ? _GravarSaidaLote(lote, item, saldoQuantidadeParaRegistrarSaidaLote, saidasLotesExistentes, dbContext)
                                                                                          : !(_ConverterQuantidadeParaPrimeiraUnidade(item) > saidasLotesExistentes.Sum(x => x.Quantidade))
                                                                                                 ? saldoQuantidadeParaRegistrarSaidaLote
                                                                                                 : saidasLotesExistentes.Where(x => x.LoteInterno == lote.LoteInterno).SingleOrDefault() == null 
                                                                                                                                                   ? _GravarSaidaLote(lote, item, saldoQuantidadeParaRegistrarSaidaLote, saidasLotesExistentes, dbContext)
                                                                                                                                                   : _AtualizarSaidaLote(saidasLotesExistentes.Where(x => x.LoteInterno == lote.LoteInterno).SingleOrDefault(),
                                                                                                                                                                         item,
                                                                                                                                                                         saldoQuantidadeParaRegistrarSaidaLote, dbContext);
            });
        }

        /// <summary>
        /// Adds to this lot's existing movement at most what the line still lacks compared with
        /// that movement's own quantity, and returns the balance left.
        /// </summary>
        public decimal _AtualizarSaidaLote(MovimentacaoLoteProduto movimentacaoLoteExistente, ItemNotaFiscalEntrada item, decimal saldoQuantidadeParaRegistrarSaidaLote, EnterpriseDBContext dbContext)
        {
            //Novo valor
            decimal quantidadeNecessariaAIncluirLancamento = _ConverterQuantidadeParaPrimeiraUnidade(item) - (movimentacaoLoteExistente.Quantidade ?? 0);
            // Example: line converts to 40, this movement holds 10 and the balance is 50, so 30 is
            // needed, the movement becomes 40 and 20 is returned.
            decimal novoValor = (saldoQuantidadeParaRegistrarSaidaLote <= quantidadeNecessariaAIncluirLancamento) ? saldoQuantidadeParaRegistrarSaidaLote : quantidadeNecessariaAIncluirLancamento;

            movimentacaoLoteExistente.Quantidade = movimentacaoLoteExistente.Quantidade + novoValor;
            movimentacaoLoteExistente.Atualizado = true;

            dbContext.Update(movimentacaoLoteExistente);
            dbContext.SaveChanges();

            return saldoQuantidadeParaRegistrarSaidaLote - novoValor;
        }

        /// <summary>
        /// Creates a movement for the lot on the line and returns the balance left after it.
        /// </summary>
        public decimal _GravarSaidaLote(Models.LoteProduto lote, ItemNotaFiscalEntrada item, decimal saldoQuantidadeParaRegistrarSaidaLote, List<MovimentacaoLoteProduto> saidasLotesExistentes, EnterpriseDBContext dbContext)
        {
            decimal quantidadeFinal = saldoQuantidadeParaRegistrarSaidaLote <= _ConverterQuantidadeParaPrimeiraUnidade(item) ? saidasLotesExistentes.Count > 0 ? (_ConverterQuantidadeParaPrimeiraUnidade(item) - saidasLotesExistentes.Sum(x => x.Quantidade ?? 0)) >= saldoQuantidadeParaRegistrarSaidaLote ? saldoQuantidadeParaRegistrarSaidaLote
                                                                                                                                                                       : _ConverterQuantidadeParaPrimeiraUnidade(item) - saidasLotesExistentes.Sum(x => x.Quantidade ?? 0)
                                                                                                                                                     : _ConverterQuantidadeParaPrimeiraUnidade(item) >= saldoQuantidadeParaRegistrarSaidaLote ? saldoQuantidadeParaRegistrarSaidaLote : _ConverterQuantidadeParaPrimeiraUnidade(item)
                                                                                           : _ConverterQuantidadeParaPrimeiraUnidade(item);

            MovimentacaoLoteProduto saidaLote = new MovimentacaoLoteProduto { 
                CodigoFilial = lote.CodigoFilial, 
                NumeroOrdem = lote.NumeroOrdem.Value, 
                CodigoProduto = lote.CodigoProduto, 
                LoteInterno = lote.LoteInterno, 
                Quantidade = quantidadeFinal, 
                Item = item.Item, 
                Atualizado = true,
                CodigoDeposito = string.Empty
            };

            dbContext.Add(saidaLote);
            dbContext.SaveChanges();

            return saldoQuantidadeParaRegistrarSaidaLote - quantidadeFinal;
        }

        /// <summary>
        /// Reassigns the lot to this invoice and adds the new quantity to what it already held,
        /// while overwriting observation, user, date, sale-only-balance flag, manufacture date and
        /// blocked state with the request values.
        /// </summary>
        private Models.LoteProduto _AtualizarLoteProduto(int numeroOrdem, LoteCadastrarLotesProdutoNotaEntradaInput loteInput, int oidUsuario, Models.LoteProduto lote, EnterpriseDBContext dbContext)
        {
            lote.NumeroOrdem = numeroOrdem;
            lote.Quantidade = lote.Quantidade + loteInput.QuantidadePrimeiraUnidade;
            lote.Observacao = loteInput.Observacao;
            lote.UsuarioOid = oidUsuario;
            lote.Data = new ObterDataHoraBD().Executar(dbContext);
            lote.VendeApenasSaldo = loteInput.VendeApenasSaldo;
            lote.DataLote = loteInput.DataFabricacao;
            // A blocked lot is stored with situation "1", an unblocked one with "0";
            // _CadastrarLoteProduto uses the same mapping.
            lote.Situacao = loteInput.LoteBloqueado ? "1"
                                                    : "0";

            dbContext.Update(lote);
            dbContext.SaveChanges();

            return lote;
        }

        /// <summary>
        /// Creates a lot for the invoice's filial with a new internal lot number for the product
        /// and the resolved gauge and shade ids.
        /// </summary>
        private Models.LoteProduto _CadastrarLoteProduto(NotaFiscalEntrada nota, LoteCadastrarLotesProdutoNotaEntradaInput loteInput, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext,
                                                         int oidBitola, int oidTonalidade, ITransactionContext transactionContext)
        {
            // Takes the highest internal lot number stored for the product, or "0" when none
            // exists; the values are padded to seven digits, so string ordering matches numeric
            // ordering while they fit that width.
            string ultimaLoteInternoProduto = dbContext.LotesProdutos.Where(x => x.CodigoProduto == codigoProduto).OrderByDescending(x => x.LoteInterno).FirstOrDefault()?.LoteInterno ?? "0";
            // Strips leading zeros, adds one and pads back to seven digits. Example: "0000041"
            // becomes "0000042"; with no previous lot the first number is "0000001".
            string novoLoteInterno = ultimaLoteInternoProduto != "0" ? (Convert.ToInt32(ultimaLoteInternoProduto.TrimStart('0')) + 1).ToString().PadLeft(7, '0') : "0000001";

            //Verifica se o lote interno gerado está disponível, caso contrário enche repete até o LI está disponivel e gera novo lote interno
            string loteInterno = codigoProduto + novoLoteInterno;

            // GerarChaveUnica is given the product-prefixed key, the "##LI##" tag and a callback
            // that builds the next candidate by adding the attempt count to the proposed number,
            // keeping the product code as prefix.
            string novoLoteInternoGerado = new GerarChaveUnica().Executar(loteInterno, "##LI##", dbContext, (valorAtual, numeroTentativas) => {

                string valorNovo = (Convert.ToInt32(novoLoteInterno) + numeroTentativas).ToString().PadLeft(7, '0');

                return codigoProduto + valorNovo;
            });

            Models.LoteProduto lote = new Models.LoteProduto {
                CodigoFilial = nota.CodigoFilial,
                NumeroOrdem = nota.NumeroOrdem,
                CodigoProduto = codigoProduto,
                LoteInterno = novoLoteInternoGerado.Substring(codigoProduto.Length),
                Lote = loteInput.Lote,
                Quantidade = loteInput.QuantidadePrimeiraUnidade,
                Observacao = loteInput.Observacao,
                UsuarioOid = oidUsuario,
                Data = new ObterDataHoraBD().Executar(dbContext),
                OidBitola = oidBitola,
                OidTonalidade = oidTonalidade,
                VendeApenasSaldo = loteInput.VendeApenasSaldo,
                DataLote = loteInput.DataFabricacao,
                Situacao = loteInput.LoteBloqueado ? "1"
                                                   : "0"
            };

            dbContext.Add(lote);
            dbContext.SaveChanges();

            return lote;
        }

        /// <summary>
        /// Finds the lot matching code, shade, gauge, filial and product; SingleOrDefault expects
        /// at most one such row and throws if there are several, which the outer catch turns into
        /// an error result with rollback.
        /// </summary>
        public Models.LoteProduto _BuscarLote(string lote, int oidTonalidade, int oidBitola, string codigoFilial, string codigoProduto, EnterpriseDBContext dbContext)
        {
            return dbContext.LotesProdutos.Where(x => x.Lote == lote && x.OidTonalidade == oidTonalidade && x.OidBitola == oidBitola && x.CodigoFilial == codigoFilial && x.CodigoProduto == codigoProduto).SingleOrDefault();
        }
        
        /// <summary>
        /// Reads the supplier-unlinking parameter for a filial, with the status filter of
        /// ObterParametros ignored.
        /// </summary>
        private Func<(int oidFilial, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroDesvincularFornecedorCadastroTonalidadeBitola = new MemoizeOneArgument<(int oidFilial, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            ObterParametroInput dados = new ObterParametroInput { NomeInterno = "DESVINCULAR_FORNECEDOR_TONALIDADE_BITOLA_CONTROLE_LOTE", OidItem = input.oidFilial };
            return new ObterParametros().Executar(dados, input.dbContext, ignorarFiltroStatus: true);
        }).Memoize();

        /// <summary>
        /// Reads the acting user's data; only OidFilial is used here, to choose the parameter's
        /// filial.
        /// </summary>
        public Func<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
        {
            return new ObterDadosUsuario().Executar(input.oidUsuario, input.dbContext);
        }).Memoize();

        /// <summary>
        /// Loads the invoice for the order number with the navigation data the rules and quantity
        /// conversion need; returns null when no invoice has that number.
        /// </summary>
        private Func<(int numeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada> _ObterNota = new MemoizeOneArgument<(int numeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada>(input =>
        {
            return input.dbContext.NotasFiscaisEntradas.Include(x => x.ItensNota).ThenInclude(x => x.Produto).ThenInclude(y => y.Complemento).Include(x => x.ComplementoNotaFiscalEntrada).Where(x => x.NumeroOrdem == input.numeroOrdem).SingleOrDefault();
        }).Memoize();

        /// <summary>
        /// Searches classifications linked to the supplier whose category has the gauge or shade
        /// root as parent and whose trimmed name equals the description, also requiring the
        /// classification Oid to be above 7; the first match gives the category id and stored name.
        /// </summary>
        private Func<(int oidFornecedor, int oidTonalidadeOuBitola, string descricaoTonalidadeOuBitola, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade> _ObterDadosTonalidadeOuBitolaClassificacao = new MemoizeOneArgument<(int oidFornecedor, int oidTonalidadeOuBitola, string descricaoTonalidadeOuBitola, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade>(input =>
        {
            Classificacao dados = input.dbContext.Classificacoes.Include(x => x.Categoria).Where(x => x.ItemOid == input.oidFornecedor && x.Categoria.CategoriaPaiOid == input.oidTonalidadeOuBitola && x.Oid > 7 && x.Categoria.Nome.Trim() == input.descricaoTonalidadeOuBitola).FirstOrDefault();
            return dados == null ? null : new DadosBitolaOuTonalidade { Oid = dados.Categoria.Oid, Descricao = dados.Categoria.Nome };
        }).Memoize();

        /// <summary>
        /// Searches descendancy links under the gauge or shade root, excluding a link to the root
        /// itself, for a child whose trimmed name equals the description; the first match gives the
        /// child id and stored name.
        /// </summary>
        private Func<(int oidTonalidadeOuBitola, string descricaoTonalidadeOuBitola, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade> _ObterDadosTonalidadeOuBitolaDescendencia = new MemoizeOneArgument<(int oidTonalidadeOuBitola, string descricaoTonalidadeOuBitola, EnterpriseDBContext dbContext), DadosBitolaOuTonalidade>(input =>
        {
            Descendencia dados = input.dbContext.Descendencias.Include(x => x.CategoriaInferior).Where(x => x.OidCategoriaSuperior == input.oidTonalidadeOuBitola && x.OidCategoriaInferior != input.oidTonalidadeOuBitola && x.CategoriaInferior.Nome.Trim() == input.descricaoTonalidadeOuBitola).FirstOrDefault();
            return dados == null ? null : new DadosBitolaOuTonalidade { Oid = dados.OidCategoriaInferior, Descricao = dados.CategoriaInferior.Nome };
        }).Memoize();

        /// <summary>
        /// Lists the product codes of the invoice lines; the list is null when the invoice's lines
        /// are null.
        /// </summary>
        private Func<NotaFiscalEntrada, List<string>> _ObterListaProdutosNota = new MemoizeOneArgument<NotaFiscalEntrada, List<string>>(nota =>
        {
            return nota.ItensNota?.Select(x => x.CodigoProduto).ToList(); ;
        }).Memoize();

        /// <summary>
        /// The filial stock item's minimum sale wins when positive, otherwise the product
        /// complement's when positive; null means the product has no minimum and the multiple rule
        /// is skipped.
        /// </summary>
        private Func<ItemFilialEstoque, decimal?> _ObterVendaMinimaProduto = new MemoizeOneArgument<ItemFilialEstoque, decimal?>(itemFilialEstoque =>
        {
            return (itemFilialEstoque.VendaMinima ?? 0) > 0 ? itemFilialEstoque.VendaMinima
                                                            : (itemFilialEstoque.Produto.Complemento.VendaMinima ?? 0) > 0 ? itemFilialEstoque.Produto.Complemento.VendaMinima
                                                                                                                           : null;
        }).Memoize();

        /// <summary>
        /// Gets positive-quantity movements for the line's invoice, filial and product across all
        /// lines of that product, not only the given line.
        /// </summary>
        private Func<(ItemNotaFiscalEntrada item, EnterpriseDBContext dbContext), List<MovimentacaoLoteProduto>> _ObterMovimentacaoesLoteProdutoNota = new MemoizeOneArgument<(ItemNotaFiscalEntrada item, EnterpriseDBContext dbContext), List<MovimentacaoLoteProduto>>(input =>
        {
            return input.dbContext.MovimentacoesLotesProdutos.Where(x => x.NumeroOrdem == input.item.NumeroOrdem && x.CodigoFilial == input.item.CodigoFilial && x.CodigoProduto == input.item.CodigoProduto && x.Quantidade > 0).ToList();
        }).Memoize();

        /// <summary>
        /// Gets the filial's stock items with ControlaLote true for products present on the
        /// invoice, including product and complement for the minimum-sale lookup.
        /// </summary>
        private Func<(NotaFiscalEntrada nota, EnterpriseDBContext dbContext), List<ItemFilialEstoque>> _ObterItensFiliaisEstoqueControlamLoteNota = new MemoizeOneArgument<(NotaFiscalEntrada nota, EnterpriseDBContext dbContext), List<ItemFilialEstoque>>(input =>
        {
            return input.dbContext.ItensFiliaisEstoque.Include(x => x.Produto).ThenInclude(y => y.Complemento).Where(x => x.CodigoFilial == input.nota.CodigoFilial && (x.ControlaLote ?? false) && input.nota.ItensNota.Select(y => y.CodigoProduto).ToList().Contains(x.CodigoProduto)).ToList();
        }).Memoize();
    }
}
