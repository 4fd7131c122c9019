using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.Faturamento;
using static Enterprise.Utils.Parametros.SistemaVendas;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases;
using Enterprise.Utils.Parametros.Dorrilio.ManutencaoBancoDados;

namespace Enterprise.UseCases.NotaFiscalEletronica {
    public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado {
        public record Input {
            public int NumeroPedido { get; set; }
        }

        public record Output {
            public bool NotaDebitoGerada { get; set; }
            public int? NumeroOrdem { get; set; }
        }

        private Output _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica,
            IObterNovoNumeroOrdem obterNovoNumeroOrdem,
            IAlterarChaveUnica alterarChaveUnica,
            IObterDataHoraBD obterDataHoraBD) {

            if (_ValidarGerarNotaDebito(input, dbContext, verificarTpoEmiteNotaFiscalEletronica)) {
                var dadosPedido = _ObterDadosPedido((input.NumeroPedido, dbContext));
                var totalTipoEntrega = _ObterTotalTipoEntrega((input.NumeroPedido, dbContext));
                var parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura = _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura((dadosPedido.Filial.Oid, dbContext));
                var integracoesTpo = _ObterIntegracoesTpo((parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura, dbContext)).Resultado;
                var dataHoraAtual = obterDataHoraBD.Executar(dbContext);

                var valorPagoAVista = dadosPedido.ValorPagoAVista - totalTipoEntrega.EntregaCaixa - totalTipoEntrega.EntregaExpedicao;
                var entregaFuturaMaiorQueValorPagoAVista = totalTipoEntrega.EntregaFutura > valorPagoAVista;
                var valorTotalPagoAVisita = entregaFuturaMaiorQueValorPagoAVista ? valorPagoAVista : totalTipoEntrega.EntregaFutura;

                var notaFiscalSaida = new NotaFiscalSaida {
                    NumeroOrdem = _ObterNovoNumeroOrdem((dbContext, obterNovoNumeroOrdem, alterarChaveUnica)).Resultado.NumeroOrdem,
                    NumeroOrdemVenda = dadosPedido.NumeroOrdemVenda,
                    NumeroPedido = input.NumeroPedido,
                    NumeroNota = string.Empty,
                    Serie = _ObterParametroSerieSaidaNFe((dadosPedido.Filial.Oid, dbContext)),
                    CodigoCliente = dadosPedido.Cliente.Oid,
                    DataEmissao = dataHoraAtual.Date,
                    EspecieDocumento = "NF",
                    CodigoFilial = dadosPedido.Filial.Codigo,
                    CondicaoPagamentoOid = dadosPedido.CondicaoPagamentoOid,
                    Estado = dadosPedido.Cliente.Estado,
                    Cfop = integracoesTpo[dadosPedido.Filial.Estado == dadosPedido.Cliente.Estado ? CodigosTpoIntegracao.CFOP_REMESSA_CONTA_ORDEM_INSUMOS_ESTADO_EMISSOR : CodigosTpoIntegracao.CFOP_REMESSA_CONTA_ORDEM_INSUMOS_OUTRO_ESTADO],
                    TPO = parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura.HierarquiaNumero,
                    CodigoNaturezaOperacao = int.Parse(integracoesTpo[CodigosTpoIntegracao.TPO_NATUREZA_DA_OPERACAO].Trim()),
                    ModeloNF = "55",
                    IntegracaoFaturamento = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_FAT], "S") == 0,
                    IntegracaoEstoque = "0",
                    IntegracaoContaReceber = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_REC], "S") == 0,
                    IntegracaoContabilidadeGeral = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_CTB], "S") == 0,
                    IntegracaoLivrosFiscais = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_LIF], "S") == 0,
                    CodigoMeioTransporte = string.Empty,
                    CodigoRoteiro = string.Empty,
                    CodigoTransportadora = string.Empty,
                    CodigoTransportadora2 = string.Empty,
                    CodigoVendedor = string.Empty,
                    FilialTransferencia = string.Empty,
                    NumeroNotaFiscalEcf = string.Empty,
                    PedidoImpo = string.Empty,
                    TipoNota = string.Empty,
                };
                dbContext.NotasFiscaisSaidas.Add(notaFiscalSaida);

                var complementoNotaFiscalSaida = new ComplementoNotaFiscalSaida {
                    NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                    FinalidadeNFe = (FinalidadeNFe)int.Parse(integracoesTpo[CodigosTpoIntegracao.FINALIDADE_NFE]),
                    DataEmissao = dataHoraAtual,
                    TipoNotaFiscalDebito = "06"
                };
                dbContext.ComplementosNotaFiscalSaida.Add(complementoNotaFiscalSaida);

                var complementoNotaFiscalFaturamento = new ComplementoNotaFiscalFaturamento {
                    NumeroDeOrdem = notaFiscalSaida.NumeroOrdem,
                    RazaoSocial = dadosPedido.Cliente.RazaoSocial,
                    Cgc = dadosPedido.Cliente.CpfCnpj,
                    InscricaoEstadual = dadosPedido.Cliente.InscricaoEstadual,
                    Endereco = dadosPedido.Cliente.Endereco + (!string.IsNullOrWhiteSpace(dadosPedido.Cliente.Numero) ? ' ' + dadosPedido.Cliente.Numero : string.Empty),
                    Bairro = dadosPedido.Cliente.Bairro,
                    Cidade = dadosPedido.Cliente.Cidade,
                    Estado = dadosPedido.Cliente.Estado,
                    Cep = dadosPedido.Cliente.Cep,
                    Logradouro = dadosPedido.Cliente.Endereco,
                    Numero = dadosPedido.Cliente.Numero,
                    Complemento = dadosPedido.Cliente.Complemento,
                    CodigoEnderecoEntrega = dadosPedido.EnderecoEntrega.Oid,
                    EnderecoEntrega = dadosPedido.EnderecoEntrega.Endereco + (!string.IsNullOrWhiteSpace(dadosPedido.EnderecoEntrega.Numero) ? ' ' + dadosPedido.EnderecoEntrega.Numero : string.Empty),
                    BairroEntrega = dadosPedido.EnderecoEntrega.Bairro,
                    CidadeEntrega = dadosPedido.EnderecoEntrega.Cidade,
                    EstadoEntrega = dadosPedido.EnderecoEntrega.Estado,
                    CepEntrega = dadosPedido.EnderecoEntrega.Cep,
                    TipoPessoa = dadosPedido.Cliente.TipoPessoa,
                };
                dbContext.ComplementoNotaFiscalFaturamento.Add(complementoNotaFiscalFaturamento);

                var itemNumerador = 0;
                var itensEntregaFuturaPedido = _ObterItensEntregaFuturaPedido((input.NumeroPedido, dbContext));
                var casasDecimaisPrecoVenda = _ObterParametroNumeroCasasDecimaisPrecoVenda((dadosPedido.Filial.EmpresaOid, dbContext));
                var listaItens = new List<ItemNotaFiscalSaida>();
                foreach (var itemPedido in itensEntregaFuturaPedido) {
                    decimal precoUnitario;
                    if (entregaFuturaMaiorQueValorPagoAVista) {
                        precoUnitario = _RatearPrecoPagamentoAVista(itemPedido, totalTipoEntrega, valorTotalPagoAVisita, casasDecimaisPrecoVenda);
                    } else {
                        precoUnitario = itemPedido.Preco;
                    }
                    var itemNotaFiscalSaida = new ItemNotaFiscalSaida {
                        NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                        NumeroNota = notaFiscalSaida.NumeroNota,
                        Serie = notaFiscalSaida.Serie,
                        CodigoFilial = itemPedido.CodigoFilial,
                        CodigoProduto = itemPedido.Produto.Codigo,
                        DigitoVerificador = itemPedido.Produto.DigitoVerificador,
                        Item = (++itemNumerador).ToString("00000"),
                        Quantidade = itemPedido.Quantidade,
                        Unidade = itemPedido.Unidade,
                        Preco = precoUnitario,
                        PrecoVendaTabela = precoUnitario,
                        EstoqueAtualizado = false,
                        ItemPedido = itemPedido.NumeroItem,
                        Cst = itemPedido.Produto.Origem + "90",
                        CodigoMensagemTributaria = string.Empty,
                        CodigoClassificacaoFiscal = itemPedido.Produto.CodigoClassificacaoFiscal,
                        CodigoFiscalOperacao = notaFiscalSaida.Cfop,
                        DataEmissao = notaFiscalSaida.DataEmissao
                    };
                    dbContext.ItensNotasFiscaisSaidas.Add(itemNotaFiscalSaida);

                    var itemNotaFiscalSaidaComplemento = new ItemNotaFiscalSaidaComplemento {
                        NumeroOrdem = itemNotaFiscalSaida.NumeroOrdem,
                        Item = itemNotaFiscalSaida.Item
                    };
                    dbContext.ItensNotaFiscalSaidaComplemento.Add(itemNotaFiscalSaidaComplemento);
                    listaItens.Add(itemNotaFiscalSaida);
                }
                notaFiscalSaida.ValorContabil = listaItens.Sum(p => Math.Truncate((p.Quantidade * p.Preco) * 100M) / 100M);

                notaFiscalSaida.ValorIsentoIcms = notaFiscalSaida.ValorContabil;

                var integraLif = integracoesTpo[CodigosTpoIntegracao.INTEGRA_LIF];
                var integraLifBoolean = integraLif != null && string.Compare(integraLif, "S", true) == 0;
                if (integraLifBoolean) {
                    var notasFiscaisSaidasCfos = new NotaFiscalSaidaCfo {
                        NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                        NumeroNota = notaFiscalSaida.NumeroNota,
                        Serie = notaFiscalSaida.Serie,
                        CodigoCliente = notaFiscalSaida.CodigoCliente,
                        CodigoFiscalOperacao = notaFiscalSaida.Cfop,
                        CodigoNaturezaOperacao = notaFiscalSaida.CodigoNaturezaOperacao,
                        ValorIsentoIcms = notaFiscalSaida.ValorContabil
                    };
                    dbContext.NotasFiscaisSaidasCfos.Add(notasFiscaisSaidasCfos);
                }

                dbContext.SaveChanges();

                return new Output {
                    NotaDebitoGerada = true,
                    NumeroOrdem = notaFiscalSaida.NumeroOrdem
                };
            }
            return new Output {
                NotaDebitoGerada = false
            };
        }

        private bool _ValidarGerarNotaDebito(Input input, EnterpriseDBContext dbContext, IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica) {
            var dadosPedido = _ObterDadosPedido((input.NumeroPedido, dbContext));
            if (dadosPedido.SimplesFaturamento) {
                return false;
            }

            if (!_ObterParametroEmitirNotaDebitoPagamentosAntecipadosEntregaFutura((dadosPedido.Filial.Oid, dbContext))) {
                return false;
            }

            var itensEntregaFuturaPedido = _ObterItensEntregaFuturaPedido((input.NumeroPedido, dbContext));
            if (itensEntregaFuturaPedido.Count == 0) {
                return false;
            }

            if (_VerificarDocumentoFiscalEletronicoEmitido((itensEntregaFuturaPedido, dbContext))) {
                return false;
            }

            if (!_VerificarTpoEmiteNotaFiscalEletronica((dadosPedido.Tpo, dadosPedido.Filial.Codigo, dbContext, verificarTpoEmiteNotaFiscalEletronica)).Resultado.EmiteNotaFiscalEletronica) {
                return false;
            }

            var totalTipoEntrega = _ObterTotalTipoEntrega((input.NumeroPedido, dbContext));
            if (dadosPedido.ValorPagoAVista <= totalTipoEntrega.EntregaCaixa + totalTipoEntrega.EntregaExpedicao) {
                return false;
            }

            return true;
        }

        private static decimal _RatearPrecoPagamentoAVista(ItemPedido itemPedido, TotalTipoEntrega totalTipoEntrega, decimal valorPagoAVista, int casasDecimais) {
            var itemPedidoPreco = itemPedido.Preco * itemPedido.Quantidade;

            var percentualDoItemEmRelacaoEntregaFutura = itemPedidoPreco / totalTipoEntrega.EntregaFutura;
            var valorApropriado = percentualDoItemEmRelacaoEntregaFutura * valorPagoAVista;
            var precoRateado = Math.Round(valorApropriado / itemPedido.Quantidade, casasDecimais);

            return precoRateado;
        }

        private readonly Func<(int, EnterpriseDBContext), bool> _ObterParametroEmitirNotaDebitoPagamentosAntecipadosEntregaFutura = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(p => {
            var (oid, dbContext) = p;
            var filialParametro = new ObterParametroInput {
                NomeInterno = "REFORMA_TRIBUTARIA_EMITIR_NFDEBITO_PAG_ANTECIPADO_ENTREGA_FUTURA",
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            var filialParametroValor = filialParametroOutput?.Valor;
            if (filialParametroValor != null && string.Compare(filialParametroValor, "S", true) == 0) {
                return true;
            }
            return false;
        }).Memoize();

        private readonly Func<(int, EnterpriseDBContext), Tpo> _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura = new MemoizeOneArgument<(int, EnterpriseDBContext), Tpo>(dto => {
            var (oid, dbContext) = dto;
            var filialParametro = new ObterParametroInput {
                NomeInterno = "REFORMA_TRIBUTARIA_TPO_NFDEBITO_PAG_ANTECIPADO_ENTREGA_FUTURA",
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            return new Tpo(filialParametroOutput.Valor);
        }).Memoize();

        private readonly Func<(int, EnterpriseDBContext), string> _ObterParametroSerieSaidaNFe = new MemoizeOneArgument<(int, EnterpriseDBContext), string>(p => {
            var (oid, dbContext) = p;
            var filialParametro = new ObterParametroInput {
                NomeInterno = Filial.SERIE_NF_SAIDA_ELETRONICA,
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            var filialParametroValor = filialParametroOutput?.Valor;
            return filialParametroValor ?? string.Empty;
        }).Memoize();

        private readonly Func<(int, EnterpriseDBContext), DadosPedido> _ObterDadosPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), DadosPedido>(dto => {
            var (numeroPedido, dbContext) = dto;
            var result = dbContext.Representantes.AsNoTracking().Join(
                                            dbContext.PedidosVenda.AsNoTracking(),
                                            representante => representante.Codigo,
                                            pedido => pedido.CodigoRepresentante,
                                            (representante, pedido) => new {
                                                representante.Tpo,
                                                pedido.NumeroOrdemVenda,
                                                pedido.NumeroPedido,
                                                pedido.CodigoFilial,
                                                pedido.CodigoCliente,
                                                pedido.CodigoCondicaoPagamento,
                                                pedido.Simples
                                            }
                                        )
                                       .Join(
                                           dbContext.Filiais.AsNoTracking(),
                                            last => last.CodigoFilial,
                                            filial => filial.Codigo,
                                            (last, filial) => new {
                                                last.Tpo,
                                                last.NumeroOrdemVenda,
                                                last.NumeroPedido,
                                                last.CodigoFilial,
                                                last.CodigoCliente,
                                                last.CodigoCondicaoPagamento,
                                                last.Simples,
                                                filial.Oid,
                                                filial.Estado,
                                                filial.EmpresaOid,
                                                filial.Codigo
                                            }
                                       )
                                       .Join(
                                            dbContext.Clientes.AsNoTracking(),
                                            last => last.CodigoCliente,
                                            cliente => cliente.Codigo,
                                            (last, cliente) => new {
                                                last.Tpo,
                                                last.NumeroOrdemVenda,
                                                last.NumeroPedido,
                                                last.CodigoFilial,
                                                last.CodigoCliente,
                                                last.CodigoCondicaoPagamento,
                                                last.Simples,
                                                FilialOid = last.Oid,
                                                FilialEstado = last.Estado,
                                                last.EmpresaOid,
                                                last.Codigo,
                                                cliente.RazaoSocial,
                                                cliente.CpfCnpj,
                                                cliente.InscricaoEstadual,
                                                cliente.Endereco,
                                                cliente.Numero,
                                                cliente.Bairro,
                                                cliente.Cidade,
                                                cliente.Estado,
                                                cliente.Cep,
                                                cliente.Complemento,
                                                cliente.TipoPessoa,
                                                ClienteOid = cliente.Oid
                                            }
                                       )
                                       .First(last => last.NumeroPedido == numeroPedido);

            return new DadosPedido {
                Tpo = result.Tpo,
                NumeroOrdemVenda = result.NumeroOrdemVenda,
                NumeroPedido = result.NumeroPedido,
                Filial = new Filial { Oid = result.FilialOid, Estado = result.FilialEstado, EmpresaOid = result.EmpresaOid, Codigo = result.Codigo},
                CodigoCliente = result.CodigoCliente,
                CondicaoPagamentoOid = result.CodigoCondicaoPagamento,
                Cliente = new Cliente {
                    Oid = result.ClienteOid,
                    RazaoSocial = result.RazaoSocial,
                    CpfCnpj = result.CpfCnpj,
                    InscricaoEstadual = result.InscricaoEstadual,
                    Endereco = result.Endereco,
                    Numero = result.Numero,
                    Bairro = result.Bairro,
                    Cidade = result.Cidade,
                    Estado = result.Estado,
                    Cep = result.Cep,
                    Complemento = result.Complemento,
                    TipoPessoa = result.TipoPessoa,
                    Codigo = result.CodigoCliente
                },
                SimplesFaturamento = result.Simples == "S",
                EnderecoEntrega = dbContext.PedidosVenda.AsNoTracking().Join(
                                                dbContext.OrdemVendas.AsNoTracking(),
                                                pedidoVenda => pedidoVenda.NumeroOrdemVenda,
                                                ordemVenda => ordemVenda.NumeroOrdemVenda,
                                                (pedidoVenda, ordemVenda) => new { pedidoVenda.NumeroPedido, ordemVenda.CodigoEnderecoEntrega}
                                            ).Join(
                                                dbContext.EnderecoEntrega.AsNoTracking(),
                                                last => last.CodigoEnderecoEntrega,
                                                enderecoEntrega => enderecoEntrega.EnderecoCodigo,
                                                (last, enderecoEntrega) => new { last.NumeroPedido, EnderecoEntrega = enderecoEntrega }
                                            ).Where(
                                                p => p.NumeroPedido == numeroPedido
                                            )
                                            .Select(q => q.EnderecoEntrega)
                                            .FirstOrDefault()
            };
        }).Memoize();

        private readonly Func<(int, EnterpriseDBContext), List<ItemPedido>> _ObterItensEntregaFuturaPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), List<ItemPedido>>(dto => {
            var (numeroPedido, dbContext) = dto;
            var customizedPacks = dbContext.ComplementosItemPedido.Select(p => new { p.NumeroPedido, p.Item, p.CustomizedPacking, p.NumeroReferencia }).Where(p => p.CustomizedPacking!.StartsWith('[') && p.CustomizedPacking!.EndsWith(']'));

            var result = dbContext.ItensPedidoVenda.AsNoTracking().Join(
                                              dbContext.PedidosVenda.AsNoTracking(),
                                              itemPedidoVenda => itemPedidoVenda.NumeroPedido,
                                              pedidoVenda => pedidoVenda.NumeroPedido,
                                              (itemPedidoVenda, pedidoVenda) => new { pedidoVenda.NumeroOrdemVenda, pedidoVenda.CodigoFilial, itemPedidoVenda.CodigoProduto, itemPedidoVenda.Custo, itemPedidoVenda.NumeroPedido, itemPedidoVenda.PrecoVenda, itemPedidoVenda.Quantidade, itemPedidoVenda.Unidade, itemPedidoVenda.NumeroItem, itemPedidoVenda.DataRevisao, itemPedidoVenda.ItemOrigem, itemPedidoVenda.Device, pedidoVenda.CodigoCliente }
                                          )
                                          .Join(
                                              dbContext.OrdemVendas.AsNoTracking(),
                                              last => last.NumeroOrdemVenda,
                                              ordemVenda => ordemVenda.NumeroOrdemVenda,
                                              (last, ordemVenda) => new { last.CodigoFilial, last.CodigoProduto, last.Custo, last.NumeroPedido, last.PrecoVenda, last.Quantidade, last.Unidade, last.NumeroItem, OrdemVendaCodigoEnderecoEntrega = ordemVenda.CodigoEnderecoEntrega, last.DataRevisao, last.ItemOrigem, last.Device, last.CodigoCliente }
                                          )
                                          .Join(
                                              dbContext.Produtos.AsNoTracking(),
                                              last => last.CodigoProduto,
                                              produto => produto.Codigo,
                                              (last, produto) => new { last.CodigoFilial, last.CodigoProduto, last.Custo, last.NumeroPedido, last.PrecoVenda, last.Quantidade, last.Unidade, last.NumeroItem, last.OrdemVendaCodigoEnderecoEntrega, produto.DigitoVerificador, produto.CodigoClassificacaoFiscal, produto.Origem, last.DataRevisao, last.ItemOrigem, last.Device, last.CodigoCliente }
                                          )
                                          .GroupJoin(
                                              dbContext.ClienteProduto.AsNoTracking(),
                                              last => new { Codigo1 = last.CodigoCliente, Filial = last.CodigoFilial, Codigo2 = last.CodigoProduto },
                                              clienteProduto => new { Codigo1 = clienteProduto.CodigoCliente, Filial = clienteProduto.CodigoFilial, Codigo2 = clienteProduto.CodigoProduto },
                                              (last, clienteProduto) => new { last.CodigoFilial, last.CodigoProduto, last.Custo, last.NumeroPedido, last.PrecoVenda, last.Quantidade, last.Unidade, last.NumeroItem, last.OrdemVendaCodigoEnderecoEntrega, last.DigitoVerificador, last.CodigoClassificacaoFiscal, last.Origem, clienteProduto, last.DataRevisao, last.ItemOrigem, last.Device }
                                          ).SelectMany(p => p.clienteProduto.DefaultIfEmpty(), (parent, child) => new { parent.CodigoFilial, parent.CodigoProduto, parent.Custo, parent.NumeroPedido, parent.PrecoVenda, parent.Quantidade, parent.Unidade, parent.NumeroItem, parent.OrdemVendaCodigoEnderecoEntrega, parent.DigitoVerificador, parent.CodigoClassificacaoFiscal, parent.Origem, ClienteProdutoPrecoVenda = child == null ? (decimal?)null : child.PrecoVenda, parent.DataRevisao, parent.ItemOrigem, parent.Device }
                                          )
                                          .GroupJoin(
                                              customizedPacks,
                                              last => new { Codigo1 = last.NumeroPedido, Codigo2 = last.NumeroItem },
                                              customizedPack => new { Codigo1 = customizedPack.NumeroPedido, Codigo2 = customizedPack.Item },
                                              (x, xs) => new { last = x, customizedPacks = xs }
                                          )
                                          .SelectMany(
                                              x => x.customizedPacks.DefaultIfEmpty(),
                                              (x, xs) => new { last2 = x.last, customizedPack = xs }
                                          )
                                          .Where(p => p.last2.NumeroPedido == numeroPedido)
                                          .Where(
                                            p => (p.last2.Origem == "3" || p.last2.Origem == "4" || p.last2.Origem == "5" || p.last2.Origem == "8") && p.last2.DataRevisao != null && p.last2.ItemOrigem == "000"
                                          ).Select(
                                            p => new {
                                                p.last2.CodigoFilial,
                                                p.last2.CodigoProduto,
                                                p.last2.Custo,
                                                p.last2.NumeroPedido,
                                                p.last2.PrecoVenda,
                                                p.last2.Quantidade,
                                                p.last2.Unidade,
                                                p.last2.NumeroItem,
                                                p.last2.OrdemVendaCodigoEnderecoEntrega,
                                                p.last2.DigitoVerificador,
                                                p.last2.CodigoClassificacaoFiscal,
                                                p.last2.Origem,
                                                p.last2.ClienteProdutoPrecoVenda,
                                                CustomizedPacking = p.customizedPack == null ? null : p.customizedPack.CustomizedPacking!.TrimEnd(']').TrimStart('['),
                                                NumeroReferencia = p.customizedPack == null ? 0 : string.IsNullOrWhiteSpace(p.customizedPack.NumeroReferencia) ? 1 : int.Parse(p.customizedPack.NumeroReferencia)
                                            }
                                          ).ToList();

            return result.Select(
                p => new ItemPedido {
                    CodigoFilial = p.CodigoFilial,
                    Produto = new Produto {
                        Codigo = p.CodigoProduto,
                        DigitoVerificador = p.DigitoVerificador,
                        CodigoClassificacaoFiscal = p.CodigoClassificacaoFiscal,
                        Origem = p.Origem
                    },
                    Custo = p.Custo,
                    NumeroPedido = p.NumeroPedido,
                    Preco = p.ClienteProdutoPrecoVenda ?? p.PrecoVenda,
                    Quantidade = p.Quantidade,
                    Unidade = p.Unidade,
                    NumeroItem = p.NumeroItem,
                    OrdemVendaCodigoEnderecoEntrega = p.OrdemVendaCodigoEnderecoEntrega,
                    CustomizedPacking = p.CustomizedPacking,
                    NumeroReferencia = p.NumeroReferencia
                }
            ).ToList();
        }).Memoize();

        private readonly Func<(int, EnterpriseDBContext), TotalTipoEntrega> _ObterTotalTipoEntrega = new MemoizeOneArgument<(int, EnterpriseDBContext), TotalTipoEntrega>(dto => {
            var (numeroPedido, dbContext) = dto;
            var result = dbContext.PedidosVenda.Join(
                                               dbContext.OrdemVendas,
                                               pedidoVenda => pedidoVenda.NumeroOrdemVenda,
                                               ordemVenda => ordemVenda.NumeroOrdemVenda,
                                               (pedidoVenda, ordemVenda) => new { pedidoVenda.NumeroPedido, ordemVenda.TipoEntrega }
                                           )
                                           .Where(p => p.NumeroPedido == numeroPedido)
                                           .GroupBy(p => 0)
                                           .Select(
                                               p => new {
                                                   EntregaCaixa = p.Sum(q => q.TipoEntrega == "C" ? 1 : 0),
                                                   EntregaExpedicao = p.Sum(q => q.TipoEntrega == "E" ? 1 : 0),
                                                   EntregaFutura = p.Sum(q => q.TipoEntrega == "F" ? 1 : 0)
                                               }
                                           )
                                           .FirstOrDefault();

            if (result == null) {
                return new TotalTipoEntrega {
                    EntregaCaixa = 0M,
                    EntregaExpedicao = 0M,
                    EntregaFutura = 0M
                };
            }

            return new TotalTipoEntrega {
                EntregaCaixa = result.EntregaCaixa,
                EntregaExpedicao = result.EntregaExpedicao,
                EntregaFutura = result.EntregaFutura
            };
        }).Memoize();

        private readonly Func<(EnterpriseDBContext, IObterNovoNumeroOrdem, IAlterarChaveUnica), ResultadoOperacao<ObterNovoNumeroOrdem.Output>> _ObterNovoNumeroOrdem = new MemoizeOneArgument<(EnterpriseDBContext, IObterNovoNumeroOrdem, IAlterarChaveUnica), ResultadoOperacao<ObterNovoNumeroOrdem.Output>>(
            p => {
                var (dbContext, obterNovoNumeroOrdem, alterarChaveUnica) = p;
                return obterNovoNumeroOrdem.Executar(dbContext, alterarChaveUnica);
            }
        ).Memoize();

        private readonly Func<(Tpo tpo, EnterpriseDBContext dbContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>> _ObterIntegracoesTpo = new MemoizeOneArgument<(Tpo tpo, EnterpriseDBContext dbContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>>(p =>
            new ObterIntegracaoTpo().Executar(p.tpo, p.dbContext)
        ).Memoize();

        private readonly Func<(int, EnterpriseDBContext), int> _ObterParametroNumeroCasasDecimaisPrecoVenda = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(p => {
            var (oid, dbContext) = p;
            var parametro = new ObterParametroInput {
                NomeInterno = Empresa.CASAS_DECIMAIS_PRECO_VENDA,
                OidItem = oid,
            };
            var parametroOutput = new ObterParametros().Executar(parametro, dbContext, true).RBang();
            var parametroValor = parametroOutput?.Valor;
            if (parametroValor != null && int.TryParse(parametroValor, out var parametroInt) && parametroInt >= 0 && parametroInt <= 5) {
                return parametroInt;
            } else {
                return 2;
            }
        }).Memoize();

        private readonly Func<(List<ItemPedido>, EnterpriseDBContext), bool> _VerificarDocumentoFiscalEletronicoEmitido = new MemoizeOneArgument<(List<ItemPedido>, EnterpriseDBContext), bool>(dto => {
            var (itensEntregaFuturaPedido, dbContext) = dto;
            return false;
        }).Memoize();

        private readonly Func<(string, string, EnterpriseDBContext, IVerificarTpoEmiteNotaFiscalEletronica), ResultadoOperacao<VerificarTpoEmiteNotaFiscalEletronica.Output>> _VerificarTpoEmiteNotaFiscalEletronica = new MemoizeOneArgument<(string, string, EnterpriseDBContext, IVerificarTpoEmiteNotaFiscalEletronica), ResultadoOperacao<VerificarTpoEmiteNotaFiscalEletronica.Output>>(
            p => {
                var (tpo, codigoFilial, dbContext, verificarTpoEmiteNotaFiscalEletronica) = p;
                var verificarTpoEmiteNotaFiscalEletronicaInput = new VerificarTpoEmiteNotaFiscalEletronica.Input {
                    Tpo = tpo,
                    CodigoFilial = codigoFilial
                };
                return verificarTpoEmiteNotaFiscalEletronica.Executar(verificarTpoEmiteNotaFiscalEletronicaInput, dbContext);
            }
        ).Memoize();
    }
}
