using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
        public ResultadoOperacao<Contratos.DesdobrarItemPedidoOutput> Executar(int numeroPedido, Contratos.DesdobrarItemPedidoInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {
            var log = new Log("DesdobrarItemPedido", metodo: " Executar ");

            try {
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(numeroPedido, dados, oidUsuario, dbContext);

                var resultadoOperacao = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacao(numeroPedido, dados, oidUsuario, dbContext, transactionContext)
                    : new ResultadoOperacao<Contratos.DesdobrarItemPedidoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                {"%mensagem", resultadoValidacao.Mensagem}
                            })
                        }
                    };

                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception exception)
            {
                log.Error(ObterStackTraceCompleta.Obter(exception));
                transactionContext.Rollback();
                return Utils.ObterResultadoOperacaoParaExcecao<Contratos.DesdobrarItemPedidoOutput>.Obter(exception);
            }
        }

#if CONTRATO_ANTIGO_DESDOBRAMENTO
        // Validações do contrato antigo (ItemADesdobrarInput plano: Item, ItemOriginal, QuantidadeDesdobrada, TipoEntrega, NumeroPedido),
        // fora da compilação: o contrato atual é validado em DesdobrarItemPedido.Validacoes.cs.
        public ResultadoValidacao<Contratos.DesdobrarItemPedidoInput> _ExecutarValidacoes(int numeroPedido, Contratos.DesdobrarItemPedidoInput input, int OidUsuario, EnterpriseDBContext dbContext)
        {
            var pipelineValidacoes = new PipelineValidacoes<Contratos.DesdobrarItemPedidoInput>(input)
                .Adicionar(i => numeroPedido <= 0, i => "Informe o número de um orçamento!") 
                .Adicionar(i => !_ValidarNumeroPedidoEItemValido(numeroPedido, i, dbContext), i => "Número do pedido ou item inválido!"); //Validações posteriores na chamada direta da validação!

            var itensPedido = _ObterItensPedido(numeroPedido, dbContext);

            if (numeroPedido > 0 &&// Somente trata aqui se for uma chamada de um orcamento.
                _ValidarNumeroPedidoEItemValido(numeroPedido, input, dbContext)) {

                pipelineValidacoes.Adicionar(i => !i.ItensDesdobrar.Where(a => a.QuantidadeDesdobrada > 0).Any(), i => "Desdobramento com valores zerados ou negativos!");

                foreach (var item in input.ItensDesdobrar) {
                    pipelineValidacoes.Adicionar(i => !_ValidarQuantidadesTotaisNoItem(itensPedido, i), v => "O total da quantidade desdobrada do produto " + item.CodigoProduto + " deve ser igual a quantidade original do item " + item.Item + ". Quantidade desdobrada atual = " + v.ItensDesdobrar.Where(w => w.ItemOriginal == item.ItemOriginal).Sum(s => s.QuantidadeDesdobrada))
                                 .Adicionar(i => !_ValidarTipoEntrega(item, itensPedido), i => "Não permitido alteração de tipo de entrega.")
                                 .Adicionar(i => !_ValidarBonificacaoFalha(item, itensPedido), i => "Não permitido alteração de tipo de Falha, pois trata-se de módulo ST ou Bonificacão.");
                }

                pipelineValidacoes.Adicionar(i => !_ValidarQuantidadesTotaisNoItem(itensPedido, i), i => "O item esta com quantidade desdobrada diferente do original.")
                                 .Adicionar(i => i.ItensDesdobrar.Any(itemDesdobrar => !_ValidarTipoEntrega(itemDesdobrar, itensPedido)), i => "Não permitido alteração de tipo de entrega.")
                                 .Adicionar(i => i.ItensDesdobrar.Any(itemDesdobrar => !_ValidarComponenteUnitario(itemDesdobrar, itensPedido.First(w => w.NumeroItem == itemDesdobrar.Item))), i => "Não permitido desdobrar componente com Base.");

                var filial = _ObterOidFilial((numeroPedido, dbContext));
                var parametroDefinirPrevisaoEntregaPorItem = _ParametroDefinirPrevisaoEntregaPorItem(dbContext);
                var parametroDataMarcadaObrigatoriaOrcamento = _ParametroDataMarcadaObrigatoriaOrcamento((filial, dbContext));
                var utilizaGerenciamentoCapacidadeCarga = _ParametroUtilizaGerenciamentoCapacidadeCarga((filial, dbContext));
                var parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento = _ParametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento((1, dbContext));

                input?.ItensDesdobrar?.ForEach(c => {
                    var itemPedido = _ObterItensPedido(numeroPedido, dbContext).First(w => w.NumeroItem == c.Item);
                    var possuiEntregaPosterior = _ObterEntregaPosterior(numeroPedido, c, dbContext).First().EntregaPosterior;
                    var temEntregaPosterior = possuiEntregaPosterior && _ObterEntregaPosterior(numeroPedido, c, dbContext).First().Reserva != "S";

                    pipelineValidacoes.Adicionar(e => !_ValidarTipoEntregaCarroSemGerenciamento(input, numeroPedido, dbContext), i => "Tipo de entrega carro(C) só é permitida com parâmetro Utiliza Gerenciamento Capacidade Carga=N")
                                      .Adicionar(e => _ValidarTipoEntregaCarroComGerenciamento(input, numeroPedido, dbContext), i => "Tipo de entrega carro(C) só é permitida com parâmetro Utiliza Gerenciamento Capacidade Carga=S")
                                      .Adicionar(e =>
                                                {
                                                    DateTime? data = null;
                                                    if(c.TipoEntrega == ETipoEntrega.Carro)
                                                    {
                                                       return _ValidaDatasViagem(parametroDataMarcadaObrigatoriaOrcamento, !parametroDefinirPrevisaoEntregaPorItem, parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento, c, itemPedido, dbContext, out data);
                                                    }
                                                    else if(c.TipoEntrega == ETipoEntrega.Futura)
                                                    {
                                                       var dataMarcada = DateTime.Now.DataHoraTimeZoneEmpresa(FilialService.ObterOidFilialIndependenteTipo(dbContext));
                                                       var dataPrevisao = itemPedido.DataPrevisaoEntrega;
                                                       var tipoEntregaOrigem = itemPedido.TipoEntrega;

                                                       if(// F -> F
                                                          (tipoEntregaOrigem == "F" && dbContext.tb_it_pedi_tipo_entrega_futura.Count(x => x.NumeroPedido == itemPedido.NumeroPedido && 
                                                                                       x.NumeroItem == c.Item) == 0) ||
                                                          // S -> F com data marcada e sem data previsão(modelo antigo)
                                                          ((tipoEntregaOrigem == "S" && dataMarcada.Date == dataPrevisao.Value.Date) || tipoEntregaOrigem == "C")
                                                       )
                                                       {
                                                          data = Convert.ToDateTime("2050-01-01");
                                                       }
                                                    }
                                                    // para validar se existe um item do pedido com entrega posterior por item em aberto e se esta delegado o tipo de entrega
                                                    else if(HasEntregaPosteriorPorItemEmAberto(itemPedido.NumeroPedido))
                                                    {
                                                       return itemPedido.TipoEntrega == ETipoEntrega.Futura;
                                                    }
                                                    else
                                                    {
                                                       if (c.TipoEntrega == ETipoEntrega.FuturaVendaPosterior)
                                                        {
                                                            return itemPedido.TipoEntrega == ETipoEntrega.Futura || itemPedido.TipoEntrega == ETipoEntrega.FuturaVendaPosterior;
                                                        }
                                                        else
                                                        {
                                                            return true;
                                                        }
                                                    }                                                 

                                                    return _ValidarPrevisaoMarcadaVazia(data, parametroDefinirPrevisaoEntregaPorItem, itemPedido, dbContext);
                                                }, v => "Previsão Entrega invalida! Deve ser maior que o dia de hoje!")
                                      .Adicionar(e => _ValidarTipoEntregaFuturaComModeloReferencia(c, numeroPedido, dbContext), i => "Não permitido alteração de tipo de entrega para futuro com item de modelo de referência.")
                                      .Adicionar(e =>{
                                                    if(c.TipoEntrega == ETipoEntrega.Carro)
                                                    {
                                                       return _ValidaDatasViagem(parametroDataMarcadaObrigatoriaOrcamento, !parametroDefinirPrevisaoEntregaPorItem, parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento, c, itemPedido, dbContext, out _);
                                                    }

                                                    var entregaPosteriorPorItem = dbContext.tb_it_pedi_entrega_posterior
                                                    .Where(x => x.NumeroPedido == c.NumeroPedido && x.NumeroItem == c.Item)
                                                    .FirstOrDefault();

                                                    var itemPedidoTipoEntregaFutura = dbContext.tb_it_pedi_tipo_entrega_futura.Where(x => x.NumeroPedido == c.NumeroPedido &&
                                                                                        x.NumeroItem == c.Item).OrderByDescending(o=>o.DataVendaFutura).FirstOrDefault();
                                                                                        
                                                    // adicionado a validação para verificar se o orçamento esta com entrega futura por item e se esta delegado o tipo de entrega e já faz a validação da regra
                                                    if (c.TipoEntrega == ETipoEntrega.FuturaVendaPosterior && HasEntregaPosteriorPorItemEmAberto(c.NumeroPedido))
                                                    {
                                                        if(itemPedidoTipoEntregaFutura?.DataVendaFutura != null)
                                                        {
                                                            return DateTime.Now.DataHoraTimeZoneEmpresa(FilialService.ObterOidFilialIndependenteTipo(dbContext)).PrimeiroMomentoDia() < itemPedidoTipoEntregaFutura.DataVendaFutura.Date;
                                                        }
                                                        
                                                        return true;
                                                    }

                                                    if(c.TipoEntrega == ETipoEntrega.Futura || c.TipoEntrega == ETipoEntrega.FuturaVendaPosterior)
                                                    {
                                                        return DateTime.Now.DataHoraTimeZoneEmpresa(FilialService.ObterOidFilialIndependenteTipo(dbContext)).PrimeiroMomentoDia() < dbContext.ItensPedidos.FirstOrDefault(p => p.NumeroPedido == c.NumeroPedido && 
                                                                                                                                                                                                                                                p.NumeroItem==c.Item).DataMarcada.Value.Date;
                                                    }
                                                    
                                                    // para validar se existe um item do pedido com entrega posterior por item em aberto e nao permite desdobrar
                                                    if (itemPedido.TipoEntrega == ETipoEntrega.Futura || itemPedido.TipoEntrega == ETipoEntrega.FuturaVendaPosterior)
                                                    {
                                                        return false;
                                                    }

                                                    if(c.TipoEntrega == ETipoEntrega.Normal)
                                                    {
                                                        if(_ParametroVendaComEntregaPosteriorPorItem((filialDoPedido(numeroPedido, dbContext), dbContext)))
                                                        {
                                                            return entregaPosteriorPorItem == null && 
                                                            dbContext.tb_it_pedi_tipo_entrega_futura.Count(x => x.NumeroPedido == c.NumeroPedido && x.NumeroItem == c.Item
                                                                ) == 0;
                                                        }
                                                        
                                                        return true;
                                                    }

                                                    return _ValidarPrevisaoMarcadaVazia(temEntregaPosterior,
                                                                                        parametroDataMarcadaObrigatoriaOrcamento,
                                                                                        parametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento,
                                                                                        c,
                                                                                        itemPedido,
                                                                                        dbContext);
                                                }, i => "Previsão Entrega / Data Marcada invalida! Deve ser maior que o dia de hoje!")
                                      .Adicionar(e => _ValidarTipoEntregaNormalComModeloReferencia(c, numeroPedido, dbContext), i => "Não permitido alteração de tipo de entrega normal para futuro ou carro com item de modelo de referência.")
                                      .Adicionar(e => _ValidarTipoFalhaConcecionariaOuST(c, numeroPedido, dbContext), i => "Não permitido alteração de tipo de entrega para futuro ou carro com item da concessionária ou ST.");
                });
            }

            return pipelineValidacoes.Executar();
        }
#endif

        private static int filialDoPedido(int numeroPedido, EnterpriseDBContext dbContext)
        {
            return _ObterOidFilial((numeroPedido, dbContext));
        }

        public ResultadoOperacao<Contratos.DesdobrarItemPedidoOutput> _ContinuarAposValidacao(int numeroPedido, Contratos.DesdobrarItemPedidoInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var listaObjetoDesdobramento = new List<ObjetoDesdobramento>();
            listaObjetoDesdobramento = _RatearDescontoGeral(numeroPedido, listaObjetoDesdobramento, dados, dbContext);
            listaObjetoDesdobramento = _CalcularDadosTintometricos(numeroPedido, dados, dbContext, listaObjetoDesdobramento);
            listaObjetoDesdobramento = _CalcularValoresSubstituicaoTributaria(numeroPedido, listaObjetoDesdobramento, dbContext);
            var ultimoNumeroItemSalvo = 0;

            foreach (var objetoDesdobrado in listaObjetoDesdobramento)
            {
                var flagEntregaPosteriorComReserva = false;
                var flagEntregaPosterior = false;
                var utilizaValentrada = _ParametroVendaComEntregaPosteriorPorItem((_ObterOidFilial((numeroPedido, dbContext)), dbContext));
                if(utilizaValentrada)
                {
                    if (objetoDesdobrado.EntregaPosterior != null)
                    {
                        flagEntregaPosteriorComReserva = (bool)objetoDesdobrado.EntregaPosterior && objetoDesdobrado.Reserva == "S";
                        flagEntregaPosterior = (bool)objetoDesdobrado.EntregaPosterior && objetoDesdobrado.Reserva == "N";
                    }
                }

                var itemAtualPedido = ObterItemPedido(objetoDesdobrado.Item, dbContext);

                var previsaoEntregaItemPedido = itemAtualPedido.DataPrevisaoEntrega;
                decimal? ValorEntradaItemPedido = null;
                if (itemAtualPedido.Valentrada != null && itemAtualPedido.Valentrada > 0)   
                {
                    ValorEntradaItemPedido = itemAtualPedido.Valentrada;
                }

                if (previsaoEntregaItemPedido != objetoDesdobrado.PrevisaoEntrega)
                {
                    _GravarHistoricoMudancaPrevisaoDeEntrega(numeroPedido, objetoDesdobrado.CodigoProduto, previsaoEntregaItemPedido, objetoDesdobrado.PrevisaoEntrega, oidUsuario, dbContext);
                }
                
                objetoDesdobrado.ValorIPI = _CalcularIPIItemDesdobrado(objetoDesdobrado.QuantidadeOriginal, objetoDesdobrado.Quantidade, objetoDesdobrado.ValorIPI);
                objetoDesdobrado.ValorIcms = _CalcularICMSItemDesdobrado(objetoDesdobrado.QuantidadeOriginal, objetoDesdobrado.Quantidade, objetoDesdobrado.ValorIcms);
                objetoDesdobrado.ValorEntrada = _CalcularValorEntrada(objetoDesdobrado.QuantidadeOriginal, objetoDesdobrado.Quantidade, objetoDesdobrado.ValorEntrada);
                objetoDesdobrado.ValorSaldoEntrada = objetoDesdobrado.ValorSaldoEntrada - objetoDesdobrado.ValorEntrada;
                
                _GravarHistoricoMudancaTipodeEntrega(oidUsuario, numeroPedido, objetoDesdobrado.CodigoProduto, objetoDesdobrado.TipoEntrega, dbContext);

                ultimoNumeroItemSalvo = _AtualizaOuInsereItemPedidoEItemPedidoComplemento(ultimoNumeroItemSalvo, objetoDesdobrado, itemAtualPedido, dbContext, transactionContext);

                _AtualizaRemoveSeparacaoExpressa(ultimoNumeroItemSalvo, objetoDesdobrado, dbContext);

                _GravarRelacionaPedidoCompraOrcamento(numeroPedido, ultimoNumeroItemSalvo, objetoDesdobrado.Quantidade, objetoDesdobrado.CodigoProduto, objetoDesdobrado.Filial, dbContext);

                _AtualizaEmpenho(numeroPedido, ultimoNumeroItemSalvo, objetoDesdobrado, itemAtualPedido, dbContext);

                _AtualizarModalideEntrega(numeroPedido, objetoDesdobrado, ultimoNumeroItemSalvo, dbContext);
                 
                _TrataValidadeProduto(ultimoNumeroItemSalvo, numeroPedido, flagEntregaPosteriorComReserva, dados, itemAtualPedido, objetoDesdobrado, dbContext);

                _SincronizarDesdobramentoDoItemNaFilialVarejo(numeroPedido, dbContext);

                _AtualizarItemCliServico(numeroPedido, itemAtualPedido, dbContext);

                _AtualizarRelacionaFCI(objetoDesdobrado, oidUsuario, dbContext);

                _GravarHistoricoPedido(numeroPedido, ultimoNumeroItemSalvo, oidUsuario, dbContext);
            }

            return new ResultadoOperacao<Contratos.DesdobrarItemPedidoOutput>
            {
                Resultado = new Contratos.DesdobrarItemPedidoOutput
                {
                    Mensagem = "Desdobramento realizado com sucesso!",
                    Sucesso = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private void _AtualizarRelacionaFCI(ObjetoDesdobramento objetoDesdobrado, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var ultimoNumeroItem = dbContext.ItensPedidos.Where(p => p.NumeroPedido == objetoDesdobrado.NumeroPedido).Max(p => p.NumeroItem);
            var registroConhecimentoAtualiza = dbContext.RelacionaFciEntradasSaidas.FirstOrDefault(p => p.ItemPedidoFci == objetoDesdobrado.Item);
            if (registroConhecimentoAtualiza != null)
            {
                registroConhecimentoAtualiza.Quantidade = objetoDesdobrado.QuantidadeOriginal;
                dbContext.Update(registroConhecimentoAtualiza);
                dbContext.SaveChanges();

                var novoRegistroConhecimento = new RelacionaFciEntradaSaida
                {
                    ItemPedidoFci = ultimoNumeroItem,
                    CodigoFci = registroConhecimentoAtualiza.CodigoFci,
                    NumeroOrdemOrigemFci = registroConhecimentoAtualiza.NumeroOrdemOrigemFci,
                    ItemOrigemFci = registroConhecimentoAtualiza.ItemOrigemFci,
                    NumeroPedidoFci = registroConhecimentoAtualiza.NumeroPedidoFci,
                    Quantidade = objetoDesdobrado.QuantidadeOriginal,
                    CriadoEm = new ObterDataHoraBD().Executar(dbContext),
                    OidUsuario = oidUsuario
                };
                dbContext.RelacionaFciEntradasSaidas.Add(novoRegistroConhecimento);
                dbContext.SaveChanges();
            }
        }

        private void _AtualizarItemCliServico(int numeroPedido, ItemPedido itemPedidoAtualiza, EnterpriseDBContext dbContext)
        {
            var ultimoNumeroItemSalvo = dbContext.ItensPedidos
                                .Where(p => p.NumeroPedido == numeroPedido)
                                .Max(p => p.NumeroItem);

            var itemPedidoServicoOriginal = dbContext.ItensPedidosServicos
                                    .FirstOrDefault(p => p.NumeroItem == itemPedidoAtualiza.NumeroItem);

            if (itemPedidoServicoOriginal != null)
            {
                var itemPedidoServico = new ItemPedidoServico
                {
                    NumeroItem = ultimoNumeroItemSalvo, // novo numero de item depois do desdobramento
                    CodigoProduto = itemPedidoServicoOriginal.CodigoProduto,
                    PrecoUnitario = itemPedidoServicoOriginal.PrecoUnitario,
                    Executor = itemPedidoServicoOriginal.Executor
                };

                dbContext.Add(itemPedidoServico);
                dbContext.SaveChanges();
            }
        }
        private void _SincronizarDesdobramentoDoItemNaFilialVarejo(int numeroPedido, EnterpriseDBContext dbContext)
        {
            var ultimoNumeroItemSalvo = dbContext.ItensPedidos
            .Where(p => p.NumeroPedido == numeroPedido)
            .Max(p => p.NumeroItem);

            var parametroIntegrado = _ParametroAtacadoVarejoIntegrado((1, dbContext));
            var parametroOidFilial = _ObterOidFilial((numeroPedido, dbContext));
            var parametroBancoDadosSincronizacao = _ParametroAtacadoVarejoBancoDadosSincronizacao((parametroOidFilial, dbContext)).Resultado.Valor;
            var parametroSegmentoAtuacao = _ParametroAtacadoVarejoSegmentoAtuacao((parametroOidFilial, dbContext)).Resultado.Valor;

            if (parametroIntegrado &&
                !string.IsNullOrEmpty(parametroBancoDadosSincronizacao) &&
                parametroSegmentoAtuacao == "A"
            )
            {
                var relacionaPedidosVarejoAtacado = dbContext.RelacionaPedidosAtacadosVarejos
                .Where(p => p.PedidoAtacado == numeroPedido)
                .ToList();

                if (relacionaPedidosVarejoAtacado.Any() && !relacionaPedidosVarejoAtacado.Any(p => p.ItemAtacado == ultimoNumeroItemSalvo))
                {
                    var relacionaPedidoVarejoAtacado = new RelacionaPedidoAtacadoVarejo
                    {
                        PedidoAtacado = numeroPedido,
                        ItemAtacado = ultimoNumeroItemSalvo,
                        PedidoVarejo = relacionaPedidosVarejoAtacado.FirstOrDefault().PedidoVarejo,
                        ItemVarejo = 0
                    };

                    dbContext.Add(relacionaPedidoVarejoAtacado);
                    dbContext.SaveChanges();
                }
            }
        }
        private void _TrataValidadeProduto(int ultimoNumeroItemSalvo, int numeroPedido, bool excluiLote, Contratos.DesdobrarItemPedidoInput dados, ItemPedido itemPedidoAtualiza, ObjetoDesdobramento objetoDesdobrado, EnterpriseDBContext dbContext)
        {
            var trataLote = false;
            var trataValidadeProduto = false;
            var controleLote = _ParametroControleLoteTonalidade((1, dbContext));
            var controlaValidadeProdutos = _ParametroControleValidadeProdutos((1, dbContext));
            var obterParametroOutput = _ParametroTratarVendasSobEncomenda((1, dbContext));

            var encomendaOrigEncomendaSemSaldo = objetoDesdobrado.Encomenda == false && (obterParametroOutput.Resultado.Valor.Contains('3') || obterParametroOutput.Resultado.Valor.Contains('4'));
            var encomendaSemSaldo = objetoDesdobrado.Encomenda == true && (obterParametroOutput.Resultado.Valor.Contains('3') || obterParametroOutput.Resultado.Valor.Contains('4'));


            if (controlaValidadeProdutos || controleLote)
            {
                var filialReserva = !string.IsNullOrEmpty(itemPedidoAtualiza.CodigoFilialRetirada) && itemPedidoAtualiza.NumeroOrdemNotaFiscalRetiradaItem <= 7 ? itemPedidoAtualiza.CodigoFilialRetirada : itemPedidoAtualiza.CodigoFilial;
                trataLote = dbContext.ItensFiliaisEstoque.FirstOrDefault(p => p.CodigoProduto == itemPedidoAtualiza.CodigoProduto && p.Filial.CodigoFilial == filialReserva).ControlaLote == true && (objetoDesdobrado.Reserva.ToUpper() == "S" || encomendaSemSaldo || (objetoDesdobrado.EntregaPosterior.Value && itemPedidoAtualiza.Reserva.ToUpper() != "S"));
                trataValidadeProduto = dbContext.ItensFiliaisEstoque.FirstOrDefault(p => p.CodigoProduto == objetoDesdobrado.CodigoProduto && p.CodigoFilial == filialReserva).ControlaValidade.Value;
            }

            if ((trataLote || trataValidadeProduto) && !excluiLote && (!objetoDesdobrado.EntregaPosterior.Value || encomendaSemSaldo) && !encomendaOrigEncomendaSemSaldo)
            {
                var reservaLoteProduto = dbContext.ReservasLotesProdutos.FirstOrDefault(p => p.CodigoFilial == objetoDesdobrado.Filial && p.CodigoProduto == objetoDesdobrado.CodigoProduto && p.Item == objetoDesdobrado.Item);
                objetoDesdobrado.ReservaDeLoteLista.Add(reservaLoteProduto);
            }
            _InserirLote(ultimoNumeroItemSalvo, excluiLote, objetoDesdobrado, dbContext, trataLote, trataValidadeProduto);
        }

        private static void _InserirLote(int ultimoNumeroItemSalvo, bool excluiLote, ObjetoDesdobramento objetoDesdobrado, EnterpriseDBContext dbContext, bool trataLote, bool trataValidadeProduto)
        {
            if (((trataLote || trataValidadeProduto) && !excluiLote && !objetoDesdobrado.EntregaPosterior.Value) || objetoDesdobrado.Reserva.ToUpper() == "S")
            {
                var reservaLoteDoItem = dbContext.ReservasLotesProdutos.FirstOrDefault(p => p.CodigoProduto == objetoDesdobrado.CodigoProduto && p.Item == ultimoNumeroItemSalvo && p.CodigoFilial == objetoDesdobrado.Filial);

                var reservaLoteProduto = reservaLoteDoItem == null
                                         ? objetoDesdobrado.ReservaDeLoteLista.FirstOrDefault(p => p.CodigoProduto == objetoDesdobrado.CodigoProduto && p.CodigoFilial == objetoDesdobrado.Filial && p.NumeroPedido == objetoDesdobrado.NumeroPedido)
                                         : _RemoverLote(reservaLoteDoItem, dbContext);

                if (reservaLoteProduto != null)
                {
                    var loteProduto = new ReservaLoteProduto()
                    {
                        CodigoFilial = reservaLoteProduto.CodigoFilial,
                        NumeroPedido = reservaLoteProduto.NumeroPedido,
                        CodigoProduto = reservaLoteProduto.CodigoProduto,
                        LoteInterno = reservaLoteProduto.LoteInterno,
                        Quantidade = objetoDesdobrado.Quantidade,
                        ReservadoPor = $"{(int)FormulariosIgnorarReservas.DESDOBRAR_ITEM_PEDIDO}",
                        Item = ultimoNumeroItemSalvo,
                        NumeroOrdem = reservaLoteProduto.NumeroOrdem,
                        QuantidadeConferido = reservaLoteProduto.QuantidadeConferido,
                        LoteInternoAnterior = reservaLoteProduto.LoteInternoAnterior,
                        ReservaAutomatica = reservaLoteProduto.ReservaAutomatica,
                        ReservouSaldoFinal = reservaLoteProduto.ReservouSaldoFinal,
                        CodigoDeposito = reservaLoteProduto.CodigoDeposito
                    };
                    dbContext.Add(loteProduto);
                    dbContext.SaveChanges();
                }
            }
        }

        private static ReservaLoteProduto _RemoverLote(ReservaLoteProduto reservaLoteProduto, EnterpriseDBContext dbContext)
        {
            dbContext.Remove(reservaLoteProduto);
            dbContext.SaveChanges();
            return reservaLoteProduto;
        }

        private void _AtualizarModalideEntrega(int numeroPedido, ObjetoDesdobramento objetoDesdobrado, int numeroItemNovo, EnterpriseDBContext dbContext)
        {
            if (_ParametroUtilizaModalidadeEntregaOrcamento((_ObterOidFilial((numeroPedido, dbContext)), dbContext)) && objetoDesdobrado.TipoEntrega == "F")
            {
                _AtualizarOidModalidadeEntrega(numeroPedido, objetoDesdobrado, numeroItemNovo, dbContext);
            }
            else
            {
                var modalidadeEntrega = dbContext.ItensPedidosComplemento.FirstOrDefault(p => p.NumeroItemPedido == numeroItemNovo);
                modalidadeEntrega.OidModalidadeEntrega = (int)EModalidadeEntrega.Comum;

                dbContext.Update(modalidadeEntrega);
                dbContext.SaveChanges();
            }
        }
    }
}
